namespace Torlatro.Injection
{
	/// <summary>
	/// Base of classes that are injected when they are created: the derived constructor already finds its
	/// [Inject] properties set.
	/// </summary>
	public abstract class GeneralInjected : IInjectable
	{
		protected GeneralInjected()
		{
			this.Inject();
		}
	}
}
