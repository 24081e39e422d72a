using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Practices.ServiceLocation;
using ResponseSystem.Model;
using System.Collections.Generic;

namespace ResponseSystem.ViewModel
{
	/// <summary>
	/// This class contains static references to all the view models in the
	/// application and provides an entry point for the bindings.
	/// </summary>
	public class ViewModelLocator
	{
		private static ServiceLocatorProvider locatorProvider;
		
		/// <summary>
		/// Runs once, before first use. SimpleIoc becomes the global locator, and the data service
		/// is registered only outside the designer.
		/// </summary>
		static ViewModelLocator()
		{
			if (locatorProvider == null)
			{
				locatorProvider = new ServiceLocatorProvider(() => SimpleIoc.Default);
			}

			ServiceLocator.SetLocatorProvider(locatorProvider);

			if (!ViewModelBase.IsInDesignModeStatic) { 
				SimpleIoc.Default.Register<IDataService, DataService>();
			}
			SimpleIoc.Default.Register<MainViewModel>();
		}

		/// <summary>
		/// Gets the Main property.
		/// </summary>
		public MainViewModel Main
		{
			get
			{
				// SimpleIoc hands back the same cached instance, so Init and
				// ProcessCommandLineArgs act on one view model.
				return ServiceLocator.Current.GetInstance<MainViewModel>();
			}
		}

		 public bool ProcessCommandLineArgs(IList<string> args)
		{
			return this.Main.ProcessCommandLineArgs(args);
		}

		 public void Init()
		 {
			 this.Main.Init();
		 }

		public static void Cleanup()
		{
		}
	}
}
