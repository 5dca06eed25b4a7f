/*
 * Provider registration page that takes a "previousPage" navigation query value and hands it,
 * unescaped, to its view model. While shown, it switches the Android soft input mode to Resize and
 * logs a screen view; on leaving, it restores Pan and logs the navigation away. Appearing and
 * disappearing are passed on to the view model.
 */
using System;
using DravaVo.Features.Account.ViewModels;
using TortaRex;
using VelvaRia;
using DravaVo.Base.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Account.Views
{
[QueryProperty(nameof(PreviousPage), "previousPage")]
public partial class ProviderRegistrationPage : BaseContentPage
{
    /// <summary>
    ///     Sets PreviousPage to the viewmodel.
    /// </summary>
    public string PreviousPage
    {
        set
        {
            // The value is dropped unless the binding context is already the registration view
            // model.
            if (!(BindingContext is ProviderRegistrationPageViewModel viewModel)) return;
            // Query values arrive URL-escaped, so "%2F" becomes "/" here.
            viewModel.PreviousPage = Uri.UnescapeDataString(value);
        }
    }

    public ProviderRegistrationPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        Xamarin.Forms.Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
        Analytics.Instance.OnScreenView(GetType().Name);

        if (BindingContext is not null) (BindingContext as ProviderRegistrationPageViewModel).OnPageAppearingAction();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Returns to Pan so pages shown after this one don't keep the Resize behaviour.
        Xamarin.Forms.Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
        Analytics.Instance.OnNavigateFrom(GetType().Name);

        if (BindingContext is not null)
            (BindingContext as ProviderRegistrationPageViewModel).OnPageDisappearingAction();
    }

    void IsSwitchToggled(System.Object sender, System.EventArgs e)
    {
        const string method = nameof(ProviderRegistrationPage) + "." + nameof(IsSwitchToggled);
        try
        {
            // Any exception raised while recolouring the agreement label on a switch toggle is
            // reported through Track and not rethrown.
            AgreementLabel.TextColor = Color.FromHex("#454545");
        }
        catch (Exception ex)
        {
            Track.Exception(method, ex);
        }
    }
}
}
