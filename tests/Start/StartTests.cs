/*
 * Bootstrapper.Initialize registers the managers in InjectionContext.Default. The tests check that
 * each interface resolves and that the user manager is shared. They also check that the save
 * request raised on closing writes the shortcut settings to the base directory.
 */
using System;
using Torlatro.Acplay.Client;
using Torlatro.Configuration;
using Torlatro.EventService;
using Torlatro.Injection;
using Xunit;
using Zensatec.ClientModel;
using Zensatec.Configuration;

namespace Torlatro.Tests.Start
{
    // The start binds the managers again, so it runs apart from the other tests that use them.
    [Collection("Managers")]
    public class StartTests
    {
        [Fact]
        public void StartBindsEveryManagerOnceForAllWindows()
        {
            // The managers' tests may have bound them already; the start binds them afresh.
            var earlier = InjectionContext.Default.Resolve(typeof(IUserManager));
            // Initialize replaces the earlier bindings, so the user manager now resolves to a new
            // object.
            Bootstrapper.Initialize();

            var userManager = InjectionContext.Default.Resolve(typeof(IUserManager));
            Assert.NotSame(earlier, userManager);
            Assert.NotNull(((IUserManager)userManager).Status);
            // Resolving twice gives the same instance, which every window then shares.
            Assert.Same(userManager, InjectionContext.Default.Resolve(typeof(IUserManager)));
            Assert.NotNull(InjectionContext.Default.Resolve(typeof(IUpdateManager)));
            Assert.NotNull(InjectionContext.Default.Resolve(typeof(IMatchManager)));
        }

        [Fact]
        public void ClosingTheWindowWritesTheSettings()
        {
            Bootstrapper.Initialize();
            var saved = GlobalConfig.ShortcutKey.Config.ForwardMilliseconds;
            try
            {
                GlobalConfig.ShortcutKey.Config.ForwardMilliseconds = saved + 250;

                // What MainWindow raises when it closes.
                EventHub.Enqueue(EventConstants.ConfigurationSaveRequested, new object()).Wait();

                // Enqueue was waited on, so the handlers have written the file before this new
                // manager reads it.
                var fresh = new ConfigurationManager<ShortcutKeySettings>(AppDomain.CurrentDomain.BaseDirectory).Config;
                Assert.Equal(saved + 250, fresh.ForwardMilliseconds);
            }
            finally
            {
                GlobalConfig.ShortcutKey.Config.ForwardMilliseconds = saved;
                // Also writes the original value back to disk, not only to memory.
                GlobalConfig.ShortcutKey.Save();
            }
        }
    }
}
