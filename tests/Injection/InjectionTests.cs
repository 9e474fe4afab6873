/*
 * Binds three test interfaces in the shared InjectionContext.Default once, in the static
 * constructor. It then checks that subclasses of GeneralInjected and InjectedNotifyPropertyChanged
 * have their [Inject] properties filled before their own constructor bodies run. Singleton
 * bindings must give the same instance to every consumer, including another singleton, while the
 * non-singleton binding makes a new instance each time.
 */
using Torlatro.Injection;
using Torlatro.Injection.ModernUI;
using Xunit;

namespace Torlatro.Tests.Injection
{
    public interface ITestUserManager { string Status { get; } }
    public interface ITestContext { ITestUserManager UserManager { get; } }
    public interface ITestLoader { }

    class TestUserManager : ITestUserManager
    {
        public string Status { get { return "Guest"; } }
    }

    // Like PlaybackContext: a singleton that injects another binding made after its own.
    class TestContext : GeneralInjected, ITestContext
    {
        [Inject]
        public ITestUserManager UserManager { get; set; }
    }

    class TestLoader : ITestLoader
    {
    }

    // Like LoadManager: a GeneralInjected class whose constructor reads what was injected.
    class TestConsumer : GeneralInjected
    {
        public readonly string StatusInConstructor;

        public TestConsumer()
        {
            // This line reads Context, and through it the UserManager injected into the context
            // singleton, so both must be set before this body runs, or it throws
            // NullReferenceException.
            StatusInConstructor = Context.UserManager.Status;
        }

        [Inject]
        public ITestContext Context { get; set; }

        /// <summary>
        /// Written out in full, this is the same attribute as [Inject], and the tests find this
        /// property holding the user manager singleton.
        /// </summary>
        [Torlatro.Injection.InjectAttribute()]
        public ITestUserManager UserManager { get; set; }

        [Inject]
        public ITestLoader Loader { get; set; }
    }

    // Like the view models: injected by InjectedNotifyPropertyChanged, which touches no WPF type.
    class TestViewModel : InjectedNotifyPropertyChanged
    {
        public readonly string StatusInConstructor;

        public TestViewModel()
        {
            StatusInConstructor = UserManager.Status;
        }

        [Inject]
        public ITestUserManager UserManager { get; set; }
    }

    public class InjectionTests
    {
        /// <summary>
        /// A static constructor runs once, before the class is first used, so every test sees these
        /// bindings.
        /// </summary>
        static InjectionTests()
        {
            // Bound as ManagerRegister binds, consumer before dependency.
            InjectionContext.Default.Bind<ITestContext, TestContext>(true);
            InjectionContext.Default.Bind<ITestUserManager, TestUserManager>(true);
            InjectionContext.Default.Bind<ITestLoader, TestLoader>(false);
        }

        [Fact]
        public void GeneralInjectedGetsItsPropertiesBeforeItsConstructorRuns()
        {
            var consumer = new TestConsumer();
            Assert.Equal("Guest", consumer.StatusInConstructor);
            Assert.IsType<TestContext>(consumer.Context);
            Assert.IsType<TestLoader>(consumer.Loader);
        }

        [Fact]
        public void InjectedNotifyPropertyChangedGetsItsPropertiesBeforeItsConstructorRuns()
        {
            var viewModel = new TestViewModel();
            Assert.Equal("Guest", viewModel.StatusInConstructor);
            // The view model and a fresh consumer share the one user manager.
            Assert.Same(new TestConsumer().UserManager, viewModel.UserManager);
        }

        [Fact]
        public void SingletonBindingGivesOneInstanceToEveryConsumer()
        {
            var first = new TestConsumer();
            var second = new TestConsumer();
            Assert.Same(first.Context, second.Context);
            Assert.Same(first.UserManager, second.UserManager);
            Assert.Same(first.UserManager, first.Context.UserManager);
            Assert.NotSame(first.Loader, second.Loader);
        }
    }
}
