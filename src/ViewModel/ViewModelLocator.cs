#pragma warning disable CA1822
using CoCheckApp.Model;
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;

namespace CoCheckApp.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
#pragma warning disable CA1810 // Initialize reference type static fields inline
        static ViewModelLocator()
#pragma warning restore CA1810 // Initialize reference type static fields inline
        {
            // The locator must be set before any view model is resolved through
            // ServiceLocator.Current.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            // Each service is registered once, so SimpleIoc hands the same instance to every view
            // model that asks for it.
            SimpleIoc.Default.Register<IPatientDataService, PatientDataService>();
            SimpleIoc.Default.Register<ISerialPortService, SerialPortService>();
            SimpleIoc.Default.Register<IUnitService, UnitService>();
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<EnterPatientDetailsViewModel>();
            SimpleIoc.Default.Register<ChartViewModel>();
            // SimpleIoc needs a single public constructor that it can satisfy. The bool
            // LoadExistingTests parameter is not a registered service.
            SimpleIoc.Default.Register<USBControlViewModel>();
            SimpleIoc.Default.Register<ResultsViewModel>();
            SimpleIoc.Default.Register<FullResultsViewModel>();
        }

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This non-static member is needed for data binding purposes.")]
        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        /// <summary>
        /// Cleans up all the resources.
        /// </summary>
        public static void Cleanup()
        {
        }
    }
}
