using System;
using System.Collections.Generic;

namespace Torlatro.Injection
{
	/// <summary>
	/// Binds interfaces to their implementations and hands out instances of them for [Inject] properties.
	/// </summary>
	public class InjectionContext
	{
		static readonly InjectionContext m_default = new InjectionContext();

		readonly Dictionary<Type, Binding> m_bindings = new Dictionary<Type, Binding>();

		/// <summary>
		/// The context of the whole process.
		/// </summary>
		public static InjectionContext Default
		{
			get { return m_default; }
		}

		/// <summary>
		/// Binds TInterface to TImplementation; a singleton binding creates one instance, on first use,
		/// and hands it to every consumer, otherwise each consumer gets a new instance.
		/// </summary>
		public void Bind<TInterface, TImplementation>(bool singleton) where TImplementation : TInterface
		{
			lock (m_bindings)
			{
				m_bindings[typeof(TInterface)] = new Binding(typeof(TImplementation), singleton);
			}
		}

		/// <summary>
		/// The instance bound to the type, or null when nothing is bound to it.
		/// </summary>
		public object Resolve(Type type)
		{
			Binding binding;
			lock (m_bindings)
			{
				if (!m_bindings.TryGetValue(type, out binding))
				{
					return null;
				}
			}

			return binding.GetInstance();
		}

		class Binding
		{
			readonly Type m_implementation;
			readonly bool m_singleton;
			object m_instance;

			public Binding(Type implementation, bool singleton)
			{
				m_implementation = implementation;
				m_singleton = singleton;
			}

			public object GetInstance()
			{
				if (!m_singleton)
				{
					return Activator.CreateInstance(m_implementation, true);
				}

				// Monitor is re-entrant, so a singleton whose constructor resolves other bindings on this
				// thread goes on, while other threads wait for the one instance.
				lock (this)
				{
					if (m_instance == null)
					{
						m_instance = Activator.CreateInstance(m_implementation, true);
					}

					return m_instance;
				}
			}
		}
	}
}
