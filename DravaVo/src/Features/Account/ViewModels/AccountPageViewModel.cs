/*
 * Backs the account screens by holding the name, e-mail and password entries as validatable
 * values, each paired with a label text that shows either a resource caption or the entry's first
 * validation error. The constructor creates the commands, entry objects, captions and rules, in
 * that order. The view then calls GetRossoUserData to fill the entries, and
 * SubscribeEvents/UnSubscribeEvents to follow connectivity changes. Submits go to
 * Gateway.Instance.Identity or UserManager.Instance, and their results come back through
 * message-bus or UserManager events whose handlers show alerts or navigate. Whether a SecurityPage
 * is on top of the navigation stack changes several captions and whether the e-mail entry is
 * prefilled; most methods log exceptions through Track.Exception instead of rethrowing.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using DravaVo.Base;
using DravaVo.Base.ViewModels;
using DravaVo.Features.Account.Views;
using DravaVo.Validations;
using EventBus;
using EventBus.Interfaces;
using TortaRex;
using Real.MELBENO;
using Real.MELBENO.Events;
using Real.MELBENO.Schemas.Generated;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace DravaVo.Features.Account.ViewModels
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class AccountPageViewModel : ViewModelBase
    {
        private ISubscription<AppLifecycleEventResume> ResumeSub;
        /// <summary>
        /// Set only when GetRossoUserData finds no user data yet; OnUserDataReceived passes it to
        /// UnSubscribe so the DataReceivedEvent handler runs once.
        /// </summary>
        private ISubscription<DataReceivedEvent> UserDataReceivedSub { get; set; }
        /// <summary>
        /// Holds "1" when the user's gender is UserGender.W and "0" otherwise (see SetEntryFields);
        /// it has no rules and goes straight to UpdateUser.
        /// </summary>
        private ValidatableObject<string> _gender;
        private ValidatableObject<string> _firstName;
        /// <summary>
        /// Each *LabelText field is both the caption and the error display: a failed validation
        /// replaces it with the first error, and a pass restores the resource text.
        /// </summary>
        private string _firstNameLabelText;
        private ValidatableObject<string> _lastName;
        private string _lastNameLabelText;
        private ValidatableObject<string> _email;
        private string _emailLabelText;
        private ValidatableObject<string> _repeatEmail;
        private string _repeatEmailLabelText;
        private ValidatableObject<string> _password;
        private string _passwordLabelText;
        private ValidatableObject<string> _repeatPassword;
        private string _repeatPasswordLabelText;
        /// <summary>
        /// Starts true in InitializeEntries and is flipped only by the hide-icon command.
        /// </summary>
        private bool _passwordIsHidden;
        /// <summary>
        /// Filled from Identity or from a DataReceivedEvent; SubmitEmailChangesCommandAction reads
        /// its Email to detect an unchanged address.
        /// </summary>
        private User _user;
        /// <summary>
        /// Written only by CheckInternetConnectivity and read by OnConnectivityChanged to decide
        /// whether to leave the page.
        /// </summary>
        private bool _isOnline;

        public ValidatableObject<string> Gender
        {
            get => _gender;
            set => SetProperty(ref _gender, value);
        }

        public ValidatableObject<string> FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }

        public string FirstNameLabelText
        {
            get => _firstNameLabelText;
            set => SetProperty(ref _firstNameLabelText, value);
        }

        public ValidatableObject<string> LastName
        {
            get => _lastName;
            set => SetProperty(ref _lastName, value);
        }

        public string LastNameLabelText
        {
            get => _lastNameLabelText;
            set => SetProperty(ref _lastNameLabelText, value);
        }

        public ValidatableObject<string> Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public string EmailLabelText
        {
            get => _emailLabelText;
            set => SetProperty(ref _emailLabelText, value);
        }

        public ValidatableObject<string> RepeatEmail
        {
            get => _repeatEmail;
            set => SetProperty(ref _repeatEmail, value);
        }

        public string RepeatEmailLabelText
        {
            get => _repeatEmailLabelText;
            set => SetProperty(ref _repeatEmailLabelText, value);
        }

        public ValidatableObject<string> Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public string PasswordLabelText
        {
            get => _passwordLabelText;
            set => SetProperty(ref _passwordLabelText, value);
        }

        public ValidatableObject<string> RepeatPassword
        {
            get => _repeatPassword;
            set => SetProperty(ref _repeatPassword, value);
        }

        public string RepeatPasswordLabelText
        {
            get => _repeatPasswordLabelText;
            set => SetProperty(ref _repeatPasswordLabelText, value);
        }

        public bool PasswordIsHidden
        {
            get => _passwordIsHidden;
            set => SetProperty(ref _passwordIsHidden, value);
        }

        public User User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        /// <summary>
        /// Reads AppInfo.VersionString again on every get; there is no backing field.
        /// </summary>
        public string AppInfoVersionString => AppInfo.VersionString;

        public bool IsOnline
        {
            get => _isOnline;
            set => SetProperty(ref _isOnline, value);
        }

        /// <summary>
        /// Setup failures are only logged, so an instance can exist with commands or entry objects
        /// still null.
        /// </summary>
        public AccountPageViewModel()
        {
            // The tag is this object's ToString() plus the member name, and it labels any
            // exception logged below.
            var tag = this + ".ctor";
            try
            {
                Initialize();
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// Order matters: InitializeEntries must create the ValidatableObject instances before
        /// AddValidations adds rules to them. If it fails first, AddValidations hits null fields
        /// and its exception is logged, leaving the entries without rules.
        /// </summary>
        private void Initialize()
        {
            var tag = this + ".Initialize";
            try
            {
                SetupCommands();
                InitializeEntries();
                AddValidations();
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// ConnectivityChanged is a static event, so this instance stays registered until
        /// UnSubscribeEvents runs; two calls here register the handler twice.
        /// </summary>
        public void SubscribeEvents()
        {
            var tag = this + ".SubscribeEvents";
            try
            {
                Xamarin.Essentials.Connectivity.ConnectivityChanged += OnConnectivityChanged;
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// Removes one registration, so each SubscribeEvents call needs a matching call here.
        /// </summary>
        public void UnSubscribeEvents()
        {
            var tag = this + ".UnSubscribeEvents";
            try
            {
                Xamarin.Essentials.Connectivity.ConnectivityChanged -= OnConnectivityChanged;
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// The validate actions return bool and take an optional parameter, so they are wrapped in
        /// lambdas to fit Command&lt;EventParameterObject&gt;; the EventParameterObject passed in
        /// is ignored.
        /// </summary>
        private void SetupCommands()
        {
            var tag = this + ".SetupCommands";
            try
            {
                SubmitAccountChangesCommand = new Command(SubmitAccountChangesCommandAction);
                LogoutCommand = new Command(LogoutCommandAction);
                DeleteAccountCommand = new Command(DeleteAccountCommandAction);
                SubmitEmailChangesCommand = new Command(SubmitEmailChangesCommandAction);
                SubmitPasswordChangesCommand = new Command(SubmitPasswordChangesCommandAction);
                OnPasswordHideIconTappedCommand = new Command(OnPasswordHideIconTappedCommandAction);
                ValidateFirstNameCommand = new Command<EventParameterObject>(eventParameterObject => ValidateFirstNameCommandAction(eventParameterObject));
                ValidateLastNameCommand = new Command<EventParameterObject>(eventParameterObject => ValidateLastNameCommandAction(eventParameterObject));
                ValidateEmailCommand = new Command<EventParameterObject>(eventParameterObject => ValidateEmailCommandAction(eventParameterObject));
                ValidateRepeatEmailCommand = new Command<EventParameterObject>(eventParameterObject => ValidateRepeatEmailCommandAction(eventParameterObject));
                ValidatePasswordCommand = new Command<EventParameterObject>(eventParameterObject => ValidatePasswordCommandAction(eventParameterObject));
                ValidateRepeatPasswordCommand = new Command<EventParameterObject>(eventParameterObject => ValidateRepeatPasswordCommandAction(eventParameterObject));
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// The SecurityPage check reads the top of the stack at construction time; Last() throws on
        /// an empty stack. Because the captions are set before the entry objects are created, such
        /// a failure leaves all seven entries null.
        /// </summary>
        private void InitializeEntries()
        {
            var tag = this + ".InitializeEntries";
            try
            {
                FirstNameLabelText = (string)Application.Current.Resources["ViewsAccountPageFirstNameLabelText"];
                LastNameLabelText = (string)Application.Current.Resources["ViewsAccountPageLastNameLabelText"];
                if (Shell.Current.Navigation.NavigationStack.Last() is SecurityPage)
                {
                    EmailLabelText = (string)Application.Current.Resources["ViewsAccountPageEmailLabelNewText"];
                    RepeatEmailLabelText = (string)Application.Current.Resources["ViewsAccountPageRepeatEmailLabelNewText"];
                }
                else
                {
                    EmailLabelText = (string)Application.Current.Resources["ViewsAccountPageEmailLabelText"];
                    RepeatEmailLabelText = (string)Application.Current.Resources["ViewsAccountPageRepeatEmailLabelText"];
                }
                PasswordLabelText = (string)Application.Current.Resources["ViewsAccountPagePasswordLabelText"];
                RepeatPasswordLabelText = (string)Application.Current.Resources["ViewsAccountPageRepeatPasswordLabelText"];
                // Password entries start masked.
                PasswordIsHidden = true;

                // Assigned through the fields, bypassing SetProperty; AddValidations and the
                // validate actions depend on these instances existing.
                _gender = new ValidatableObject<string>();
                _firstName = new ValidatableObject<string>();
                _lastName = new ValidatableObject<string>();
                _email = new ValidatableObject<string>();
                _repeatEmail = new ValidatableObject<string>();
                _password = new ValidatableObject<string>();
                _repeatPassword = new ValidatableObject<string>();
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// Rules are added per entry in a fixed order, and the validate actions show only
        /// Errors.FirstOrDefault(), so an entry shows one error at a time.
        /// </summary>
        private void AddValidations()
        {
            var tag = this + ".AddValidations";
            try
            {
                _firstName.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Einen Vornamen angeben." });
                _firstName.Validations.Add(new OnlyCharactersRule<string> { ValidationMessage = "Es sind nur Buchstaben erlaubt." });
                _lastName.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Einen Nachnamen angeben." });
                _lastName.Validations.Add(new OnlyCharactersRule<string> { ValidationMessage = "Es sind nur Buchstaben erlaubt." });
                _email.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Eine E-Mail Adresse ist erforderlich." });
                _email.Validations.Add(new EmailRule<string> { ValidationMessage = "Keine gültige E-Mail Adresse." });
                // The match rule is built against the _email instance that exists now, so it has
                // to run after InitializeEntries.
                _repeatEmail.Validations.Add(new EmailMatchRule<string>(ref _email));
                _password.Validations.Add(new PasswordRule<string> { ValidationMessage = "Passwort muss mind. 8 Zeichen enthalten." });
                _repeatPassword.Validations.Add(new PasswordMatchRule<string>(ref _password));
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// When Identity already holds the user, the entries are filled at once; otherwise filling
        /// waits for a DataReceivedEvent. Each call made while data is still missing subscribes
        /// again and replaces the stored handle.
        /// </summary>
        public void GetRossoUserData()
        {
            var tag = this + ".GetRossoUserData";
            try
            {
                var user = Gateway.Instance.Identity.GetUserData();
                if (user != null)
                {
                    User = user;
                    SetEntryFields();
                }
                else
                {
                    UserDataReceivedSub = MessageBus.Instance.Subscribe<DataReceivedEvent>(OnUserDataReceived);
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// The gender mapping gives UserGender.W → "1" and any other value → "0". Below a
        /// SecurityPage the e-mail entry is left empty for a new address; elsewhere it shows the
        /// stored address in lower case, e.g. "AbC" → "abc". A null User or User.Email throws here,
        /// which is logged after the earlier fields are already set.
        /// </summary>
        private void SetEntryFields()
        {
            var tag = this + ".SetEntryFields";
            try
            {
                Gender.Value = User.Gender == UserGender.W ? "1" : "0";

                FirstName.Value = User.GivenName;
                LastName.Value = User.FamilyName;
                Email.Value = Shell.Current.Navigation.NavigationStack.Last() is SecurityPage
                    ? ""
                    : User.Email.ToLower();
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }


        #region SubmitAccountChangesCommand

        public ICommand SubmitAccountChangesCommand { get; private set; }

        /// <summary>
        /// All three validators run before the check so that every label shows its own state; the
        /// check reads IsValid rather than their return values.
        /// </summary>
        private async void SubmitAccountChangesCommandAction()
        {
            var tag = this + ".EditAccountAction";
            try
            {
                //Validate First Name Entry Field
                ValidateFirstNameCommandAction();

                //Validate Last Name Entry Field
                ValidateLastNameCommandAction();

                //Validate Email Address Entry Field
                ValidateEmailCommandAction();

                if (_firstName.IsValid && _lastName.IsValid && _email.IsValid)
                {
                    // Clearing the event type's subscriptions before subscribing keeps repeated
                    // submits from registering this handler more than once.
                    MessageBus.Instance.ClearSubscriptions(typeof(UpdateUserCompletedEvent));
                    MessageBus.Instance.Subscribe<UpdateUserCompletedEvent>(OnUpdateUserCompleted);
                    // The e-mail is not sent here, since address changes go through
                    // SubmitEmailChangesCommand; gender is sent as the "0"/"1" string.
                    Gateway.Instance.Identity.UpdateUser(_gender.Value, _firstName.Value, _lastName.Value);
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// Shows the saved-changes toast with a duration argument of 3 and does not inspect the
        /// event, so any completion event triggers it.
        /// </summary>
        public void OnUpdateUserCompleted(UpdateUserCompletedEvent obj)
        {
            var tag = this + ". OnUpdateUserCompleted";
            try
            {
                Base.Toast.MakeText((string)Application.Current.Resources["ViewsAccountPageToastChangesSavedText"], 3);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }
        #endregion SubmitAccountChangesCommand

        #region LogoutCommand

        public ICommand LogoutCommand { get; private set; }

        /// <summary>
        /// Records the logout event, ends the session, then pops one page; unlike most methods here
        /// it has no try/catch.
        /// </summary>
        private async void LogoutCommandAction()
        {
            Analytics.Instance.OnCustomEvent("logout");
            Gateway.Instance.Identity.Logout();
            Analytics.Instance.OnNavigateTo("GoToRoot");
            await Shell.Current.Navigation.PopAsync();

        }

        #endregion LogoutCommand

        #region SubmitEmailChangesCommand

        public ICommand SubmitEmailChangesCommand { get; private set; }

        /// <summary>
        /// Both e-mail entries are validated so both labels update. User is fetched if still
        /// missing, and a null result makes the later comparison throw, which is logged.
        /// </summary>
        private void SubmitEmailChangesCommandAction()
        {
            var tag = this + ".SubmitEmailChangesCommandAction";
            try
            {
                ValidateEmailCommandAction();
                ValidateRepeatEmailCommandAction();

                if (User == null)
                {
                    User = Gateway.Instance.Identity.GetUserData();
                }

                if (_email.IsValid && _repeatEmail.IsValid)
                {
                    // The comparison ignores case: an entry "ABC" against a stored "abc" shows the
                    // same-address alert and requests no change.
                    if (_email.Value.ToLower() == User.Email.ToLower())
                    {
                        Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsAccountPageEmailAlertTitle"], (string)Application.Current.Resources["ViewsAccountPageEmailAlertSameAddressMessage"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                    }
                    else
                    {
                        // The new address is sent in lower case; the alerts are not awaited, so
                        // the method returns while they are still shown.
                        UserManager.Instance.ChangeEmail(Email.Value.ToLower());
                        Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsAccountPageEmailAlertTitle"], (string)Application.Current.Resources["ViewsAccountPageEmailAlertChangeRequestedMessage"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                    }
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        #endregion SubmitEmailChangesCommand

        #region SubmitPasswordChangesCommand

        public ICommand SubmitPasswordChangesCommand { get; private set; }

        /// <summary>
        /// Both password entries are validated first so their labels reflect the current input.
        /// </summary>
        private void SubmitPasswordChangesCommandAction()
        {
            var tag = this + ".SubmitPasswordChangesCommandAction";
            try
            {
                ValidatePasswordCommandAction();
                ValidateRepeatPasswordCommandAction();

                if (_password.IsValid && _repeatPassword.IsValid)
                {
                    // The handler is attached before ChangePassword starts so that an early
                    // completion is not missed; each valid submit adds one subscription, which the
                    // handler removes.
                    UserManager.Instance.UpdateCompleted += OnPasswordChanged;
                    UserManager.Instance.ChangePassword(Password.Value);
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        public ICommand OnPasswordHideIconTappedCommand { get; private set; }

        private void OnPasswordHideIconTappedCommandAction()
        {
            var tag = this + ".OnPasswordHideIconTappedCommandAction";
            try
            {
                PasswordIsHidden = !PasswordIsHidden;
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// Unsubscribes before anything else so the handler stays one-shot even if the alert
        /// throws. Only StatusCode 200 shows the success alert; any other code returns silently.
        /// </summary>
        public void OnPasswordChanged(object sender, UpdateCompleteEventArgs e)
        {
            UserManager.Instance.UpdateCompleted -= OnPasswordChanged;
            var tag = this + ".OnPasswordChanged";
            try
            {
                if (e.StatusCode == 200)
                {
                    Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsAccountPagePasswordAlertTitle"], (string)Application.Current.Resources["ViewsAccountPagePasswordAlertMessage"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                }
            }
            catch (Exception e1)
            {
                Track.Exception(tag, e1);
            }
        }

        #endregion SubmitPasswordChangesCommand

        #region DeleteAccountCommand

        public ICommand DeleteAccountCommand { get; private set; }

        /// <summary>
        /// The alert returns true for the delete answer and false for cancel; the completion
        /// handler is attached before DeleteUser starts. This method has no try/catch.
        /// </summary>
        private async void DeleteAccountCommandAction()
        {
            var decision = await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsAccountPageDeleteAccountPromptTitle"], (string)Application.Current.Resources["ViewsAccountPageDeleteAccountPromptMessage"], (string)Application.Current.Resources["ViewsAccountPageDeleteAccountPromptAnswerDelete"], (string)Application.Current.Resources["ViewsAccountPageDeleteAccountPromptAnswerCancel"]);
            if (decision)
            {
                UserManager.Instance.OperationCompleted += OnDeleteAccountCompleted;
                Gateway.Instance.Identity.DeleteUser();
            }
        }

        /// <summary>
        /// Removes itself first so it runs once. Arguments that are not UpdateCompleteEventArgs
        /// return without logging out. A "success" message shows the alert first; any other message
        /// skips it but still logs out and pops to root. A null Message throws in Equals, which is
        /// logged, and the logout is skipped.
        /// </summary>
        public async void OnDeleteAccountCompleted(object sender, EventArgs e)
        {
            UserManager.Instance.OperationCompleted -= OnDeleteAccountCompleted;
            var tag = this + ".a";
            try
            {
                if (!(e is UpdateCompleteEventArgs args))
                {
                    return;
                }
                if (args.Message.Equals("success"))
                {
                    await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsAccountPageDeleteAlertTitle"], "",
                        (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                }
                Gateway.Instance.Identity.Logout();
                await Shell.Current.Navigation.PopToRootAsync();
            }
            catch (Exception e1)
            {
                Track.Exception(tag, e1);
            }
        }

        #endregion DeleteAccountCommand

        public ICommand ValidateFirstNameCommand { get; private set; }
        /// <summary>
        /// Returns the Validate() result and sets the label to the first error or back to the
        /// caption; the parameter exists only for the command binding.
        /// </summary>
        private bool ValidateFirstNameCommandAction(EventParameterObject eventParameterObject = null)
        {
            var isValid = _firstName.Validate();
            // Both checks are needed: if IsValid is true, leftover errors do not replace the
            // caption.
            if (_firstName.Errors.Any() && !_firstName.IsValid)
            {
                FirstNameLabelText = _firstName.Errors.FirstOrDefault();
            }
            else
            {
                FirstNameLabelText = (string)Application.Current.Resources["ViewsAccountPageFirstNameLabelText"];
            }
            return isValid;
        }

        public ICommand ValidateLastNameCommand { get; private set; }
        /// <summary>
        /// Same pattern as the first-name check, applied to the last name.
        /// </summary>
        private bool ValidateLastNameCommandAction(EventParameterObject eventParameterObject = null)
        {
            var isValid = _lastName.Validate();
            if (_lastName.Errors.Any() && !_lastName.IsValid)
            {
                LastNameLabelText = _lastName.Errors.FirstOrDefault();
            }
            else
            {
                LastNameLabelText = (string)Application.Current.Resources["ViewsAccountPageLastNameLabelText"];
            }
            return isValid;
        }

        public ICommand ValidateEmailCommand { get; private set; }
        /// <summary>
        /// Same pattern; the restored caption depends on whether a SecurityPage is on top, matching
        /// InitializeEntries.
        /// </summary>
        private bool ValidateEmailCommandAction(EventParameterObject eventParameterObject = null)
        {
            var isValid = _email.Validate();
            if (_email.Errors.Any() && !_email.IsValid)
            {
                EmailLabelText = _email.Errors.FirstOrDefault();
            }
            else
            {
                // Reads the navigation stack on each validation, so the caption follows whichever
                // page is on top at that moment.
                EmailLabelText = Shell.Current.Navigation.NavigationStack.Last() is SecurityPage
                    ? (string)Application.Current.Resources["ViewsAccountPageEmailLabelNewText"]
                    : (string)Application.Current.Resources["ViewsAccountPageEmailLabelText"];
            }
            return isValid;
        }

        public ICommand ValidateRepeatEmailCommand { get; private set; }

        /// <summary>
        /// Validates the repeat entry against the rule bound to _email and restores the caption for
        /// the current page when it passes.
        /// </summary>
        private bool ValidateRepeatEmailCommandAction(EventParameterObject eventParameterObject = null)
        {
            var isValid = _repeatEmail.Validate();
            if (_repeatEmail.Errors.Any() && !_repeatEmail.IsValid)
            {
                RepeatEmailLabelText = _repeatEmail.Errors.FirstOrDefault();
            }
            else
            {
                RepeatEmailLabelText = Shell.Current.Navigation.NavigationStack.Last() is SecurityPage
                    ? (string)Application.Current.Resources["ViewsAccountPageRepeatEmailLabelNewText"]
                    : (string)Application.Current.Resources["ViewsAccountPageRepeatEmailLabelText"];
            }
            return isValid;
        }

        public ICommand ValidatePasswordCommand { get; private set; }

        /// <summary>
        /// Returns false when an exception is logged. On a pass the caption is chosen by page:
        /// PasswordLabelText below a SecurityPage and PasswordLabel2Text elsewhere, whereas
        /// InitializeEntries always sets PasswordLabelText.
        /// </summary>
        private bool ValidatePasswordCommandAction(EventParameterObject eventParameterObject = null)
        {
            var tag = this + ".ValidatePasswordCommandAction";
            try
            {
                var isValid = _password.Validate();

                if (_password.Errors.Any() && !_password.IsValid)
                {
                    PasswordLabelText = _password.Errors.FirstOrDefault();
                }
                else
                {
                    // IsValid here is the repeat entry's last result. If it failed earlier, for
                    // example because it was typed before the password was corrected, it is
                    // checked again so its error can clear.
                    if (!_repeatPassword.IsValid)
                    {
                        ValidateRepeatPasswordCommandAction();
                    }
                    PasswordLabelText = Shell.Current.Navigation.NavigationStack.Last() is SecurityPage
                        ? (string)Application.Current.Resources["ViewsAccountPagePasswordLabelText"]
                        : (string)Application.Current.Resources["ViewsAccountPagePasswordLabel2Text"];
                }

                return isValid;
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
                return false;
            }
        }

        public ICommand ValidateRepeatPasswordCommand { get; private set; }

        /// <summary>
        /// Returns false when an exception is logged. The passing caption follows the same page
        /// split as the password caption, with RepeatPasswordLabelText below a SecurityPage and
        /// RepeatPasswordLabel2Text elsewhere.
        /// </summary>
        private bool ValidateRepeatPasswordCommandAction(EventParameterObject eventParameterObject = null)
        {
            var tag = this + ".ValidateRepeatPasswordCommandAction";
            try
            {
                var isValid = _repeatPassword.Validate();

                if (_repeatPassword.Errors.Any() && !_repeatPassword.IsValid)
                {
                    RepeatPasswordLabelText = _repeatPassword.Errors.FirstOrDefault();
                }
                else
                {
                    RepeatPasswordLabelText = Shell.Current.Navigation.NavigationStack.Last() is SecurityPage
                        ? (string)Application.Current.Resources["ViewsAccountPageRepeatPasswordLabelText"]
                        : (string)Application.Current.Resources["ViewsAccountPageRepeatPasswordLabel2Text"];
                }

                return isValid;
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
                return false;
            }
        }

        /// <summary>
        /// Unsubscribes on the first event so later DataReceivedEvents are ignored. A null event
        /// leaves User unchanged, and a null obj.User makes SetEntryFields throw, which it logs
        /// itself.
        /// </summary>
        public void OnUserDataReceived(DataReceivedEvent obj)
        {
            var tag = this + ".OnUserDataReceived";
            try
            {
                MessageBus.Instance.UnSubscribe<DataReceivedEvent>(UserDataReceivedSub);
                if (obj != null)
                {
                    User = obj.User;
                    SetEntryFields();
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// Refreshes IsOnline first. When the device is offline and the top page is not
        /// AccountOverviewPage, it navigates back one level with the Shell route "..".
        /// </summary>
        public async void OnConnectivityChanged(object sender, EventArgs e)
        {
            var tag = this + ".OnConnectivityChanged";
            try
            {
                await CheckInternetConnectivity();
                if (!IsOnline && !(Shell.Current.Navigation.NavigationStack.Last() is AccountOverviewPage))
                {
                    Analytics.Instance.OnNavigateTo("GoBack");
                    await Shell.Current.GoToAsync("..");
                }
            }
            catch (Exception exception)
            {
                Track.Exception(tag, exception);
            }
        }

        /// <summary>
        /// Only NetworkAccess.Internet counts as online, so values such as ConstrainedInternet or
        /// Local set IsOnline to false. The method returns true on every path; callers read the
        /// result from IsOnline, and it awaits nothing.
        /// </summary>
        public async Task<bool> CheckInternetConnectivity()
        {
            var tag = this + ".CheckInternetConnectivity";
            try
            {
                // Check for internet
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    IsOnline = false;
                }
                else
                {
                    IsOnline = true;
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }

            return true;
        }
    }
}
