using System;
using Xamarin.Forms;
using System.Reflection;
using TinyIoC;
using DravaVo.Features.Account.ViewModels;
using System.Globalization;

namespace DravaVo.Base.ViewModels
{
    /// <summary>
    /// Static class, so one container serves the whole app. The static constructor registers the
    /// four view models before any resolve or auto-wire call.
    /// </summary>
    public static class ViewModelLocator
    {
        #region Fields

        static TinyIoCContainer _container;

        #endregion

        #region Bindable Properties

        /// <summary>
        /// The change handler runs only when the value actually changes from the default false. It
        /// does not look at the new value, so setting false after true wires the page again.
        /// </summary>
        public static readonly BindableProperty AutoWireViewModelProperty =
            BindableProperty.CreateAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), false, propertyChanged: OnAutoWireViewModelChanged);

        public static bool GetAutoWireViewModel(BindableObject bindable)
        {
            return (bool)bindable.GetValue(ViewModelLocator.AutoWireViewModelProperty);
        }

        public static void SetAutoWireViewModel(BindableObject bindable, bool value)
        {
            bindable.SetValue(ViewModelLocator.AutoWireViewModelProperty, value);
        }

        #endregion

        #region Static Properties

        /// <summary>
        /// Flat to use the Mock services
        /// </summary>
        public static bool UseMockService { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the TinyIoC container and registers the ViewModels
        /// </summary>
        static ViewModelLocator()
        {
            _container = new TinyIoCContainer();

            _container.Register<LoginPageViewModel>();
			_container.Register<RegistrationPageViewModel>();
			_container.Register<PasswordForgottenPageViewModel>();
            _container.Register<AccountPageViewModel>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Registers a Service as singleton in the TinyIoC container
        /// </summary>
        /// <typeparam name="TInterface">Type of the interface the object should be registers</typeparam>
        /// <typeparam name="T">Type of the object whiche should be registers</typeparam>
        public static void RegisterSingleton<TInterface, T>() where TInterface : class where T : class, TInterface
        {
            // Every later Resolve of TInterface returns the same T instance.
            _container.Register<TInterface, T>().AsSingleton();
        }

        /// <summary>
        /// Resolves an type from TinyIoc container.
        /// </summary>
        /// <typeparam name="T">Type of object which was resolved</typeparam>
        /// <returns>Resolved object</returns>
        public static T Resolve<T>() where T : class
        {
           return _container.Resolve<T>();
        }

        private static void OnAutoWireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Bindables that are not an Element are left untouched.
            Element view = bindable as Element;
            if (view == null)
            {
                return;
            }

            Type viewType = view.GetType();
            // Name convention, for example "DravaVo.Features.Account.Views.LoginPage" maps to
            // "DravaVo.Features.Account.ViewModels.LoginPageViewModel".
            string viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");
            string viewAssemblyName = viewType.GetTypeInfo().Assembly.FullName;
            // The assembly-qualified name lets Type.GetType find the view model in the view's own
            // assembly. The invariant culture keeps the formatting culture-neutral.
            Type viewModelType = Type.GetType(string.Format(CultureInfo.InvariantCulture, "{0}ViewModel, {1}", viewName, viewAssemblyName));
            // With no matching view model, the page keeps its current BindingContext.
            if (viewModelType == null)
            {
                return;
            }

            // Resolving through the container injects constructor dependencies such as registered
            // singletons.
            view.BindingContext = _container.Resolve(viewModelType);
        }

        #endregion
    }
}
