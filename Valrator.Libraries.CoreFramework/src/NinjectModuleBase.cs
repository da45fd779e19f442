/*
 * Abstract NinjectModule subclass adding no members; derived modules still implement Load.
 */
using Ninject.Modules;

namespace Valrator.Libraries.CoreFramework
{

	public abstract class NinjectModuleBase : NinjectModule
	{

        protected NinjectModuleBase() { }
	}
}
