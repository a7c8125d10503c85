/*
 * Builds the application's root page, with the app version, a language picker, a notice shown only
 * to admins and a list of available updates, all laid out through a hand-written render tree. On
 * first load it logs in if needed, reads the saved language, runs the firmware, software, gastable
 * and package-update checks one after another, and then starts listening for keys. Choosing a
 * language goes through the SelectedLanguage setter, which starts a confirm-and-save flow.
 * Pressing F11 opens a password dialog; saved changes cause a fresh login and rerun most of the
 * checks. The disposed flag stops work that is still awaiting from going on after the page has
 * been torn down.
 */
using BrateNex.ClassLibrary;
using BrateNex.ClassLibrary.Common.Dialogs;
using BrateNex.ClassLibrary.AppModels;
using BrateNex.FileStorage;
using BrateNex.Library.Auth;
using BrateNex.Library.Dialogs.Common;
using BrateNex.Library.Models.AppModels;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using BrateNex.Library.Services.ION_Connect;
using BrateNex.Library.Services.Panther.WebServices;
using BrateNex.Library.Services.WebAPIs;
using BrateNex.PackageManager;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Globalization;
using System.Linq.Expressions;

namespace BrateNex.Library.Pages
{
    /// <summary>
    /// Served at the root route. The class implements IDisposable so that the keyboard subscription
    /// made at the end of OnInitializedAsync is removed when the component is disposed.
    /// </summary>
    [Route("/")]
    public class Index : ComponentBase, IDisposable
    {
        [Inject] private IIONConnectWebService ionConnectWebService { get; set; }
        [Inject] private IPantherWebService pantherFirmwareWebService { get; set; }
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; }
        [Inject] private IAppSettingsStorageHelper SettingsHelper { get; set; }
        [Inject] private KeyboardWatcherService KeyboardWatcherService { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IPackageUpdater packageUpdater { get; set; }
        [Inject] private SoftwareUpdateNotificationAPIService softwareUpdateChecker { get; set; }
        [Inject] IDialogService DialogService { get; set; }
        /// <summary>
        /// Indexing returns a LocalizedString, so it is cast to string wherever a render call needs
        /// plain text.
        /// </summary>
        [Inject] private IStringLocalizer<Strings> GetLocalised { get; set; }
        [Inject] private PageNavigationService pageNavService { get; set; }

        /// <summary>
        /// Stays null until OnInitializedAsync sets it, so a render before that point shows only
        /// the "ION PC - " prefix.
        /// </summary>
        private string AppVersion;
        /// <summary>
        /// Bound as the list box Data. CheckSoftwareUpdates clears and refills this same instance
        /// instead of replacing it, so the reference handed to the list box stays valid.
        /// </summary>
        private List<SoftwareUpdateInfoModel> FirmwareUpdatesList { get; set; } = new List<SoftwareUpdateInfoModel>();
        private List<SoftwareUpdateInfoModel> SoftwareUpdatesList { get; set; } = new List<SoftwareUpdateInfoModel>();
        /// <summary>
        /// Given to the MudSelect as ToStringFunc, so each culture item shows its DisplayName. The
        /// null-conditional lets a null selection show nothing.
        /// </summary>
        private Func<CultureInfo, string> convertLanguage = ci => ci?.DisplayName;

        /// <summary>
        /// Two-way bound to the list box Value through the ValueChanged callback and the
        /// ValueExpression.
        /// </summary>
        private SoftwareUpdateInfoModel SelectedFirmwareUpdate { get; set; }
        private SoftwareUpdateInfoModel SelectedSoftwareUpdate { get; set; }

        private CultureInfo selectedLanguage;
        /// <summary>
        /// Every change of language goes through this setter, from the picker or from LoadLanguage.
        /// CultureInfo does not overload !=, so the test compares references. For example,
        /// LoadLanguage assigns a new instance, which differs from the starting null, so
        /// OnLanguageChanged runs at startup too and then returns early because the saved code
        /// matches.
        /// </summary>
        private CultureInfo SelectedLanguage
        {
            get => selectedLanguage;
            set
            {
                if(selectedLanguage != value)
                {
                    selectedLanguage = value;
                    // OnLanguageChanged is async void, so the setter returns before any dialog
                    // closes. The field already holds the new culture whatever the user answers.
                    OnLanguageChanged(value.Name);
                }
            }
        }

        /// <summary>
        /// Wraps the whole page in a padded MudStack and hands the rest of the layout to
        /// BuildPageContent as its ChildContent.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Class", "pl-2");
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildPageContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders four sections in order: version text, language row, admin notice and update
        /// panel. The sequence numbers 0 to 16 are fixed literals that Blazor uses to match frames
        /// between renders, so each one must stay unique and unchanged within this method.
        /// </summary>
        private void BuildPageContent(RenderTreeBuilder builder)
        {
            // The same fragment is given for both the Authorized and the NotAuthorized state, so
            // the version line shows whatever the authentication state is.
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Authorized", (RenderFragment<AuthenticationState>)BuildVersionText);
            builder.AddComponentParameter(2, "NotAuthorized", (RenderFragment<AuthenticationState>)BuildVersionText);
            builder.CloseComponent();

            builder.OpenComponent<MudStack>(3);
            builder.AddComponentParameter(4, "Class", "py-4");
            builder.AddComponentParameter(5, "style", "align-items:center");
            builder.AddComponentParameter(6, "Row", true);
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)BuildLanguageSelector);
            builder.CloseComponent();

            builder.OpenComponent<AuthorizeView>(8);
            // Only users in the "Admin" role get the ChildContent, so other users see no notice.
            builder.AddComponentParameter(9, "Roles", "Admin");
            builder.AddComponentParameter(10, "ChildContent", (RenderFragment<AuthenticationState>)BuildAdminNotice);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(11);
            builder.AddComponentParameter(12, "Class", "d-flex flex-row gap-10");
            builder.AddComponentParameter(13, "Style", "background-color: #EBEBEB; margin-top:12px");
            builder.AddComponentParameter(14, "Elevation", 0);
            builder.AddComponentParameter(15, "Height", "40vh");
            builder.AddComponentParameter(16, "ChildContent", (RenderFragment)BuildFirmwareUpdatesPanel);
            builder.CloseComponent();
        }

        /// <summary>
        /// The authentication state is ignored. Only the fixed prefix and AppVersion are written,
        /// for example "ION PC - v1.2.3".
        /// </summary>
        private RenderFragment BuildVersionText(AuthenticationState context) => builder =>
        {
            builder.AddMarkupContent(0, "ION PC - ");
            builder.AddContent(1, AppVersion);
        };

        private RenderFragment BuildAdminNotice(AuthenticationState context) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "background-color:#444;color:white;padding:10px");
            builder.AddContent(2, (string)GetLocalised["VisibleForAdmins"]);
            builder.CloseElement();
        };

        /// <summary>
        /// A label followed by a culture dropdown. Its ValueChanged callback assigns through
        /// SelectedLanguage, so a pick in the dropdown starts the confirmation flow in
        /// OnLanguageChanged.
        /// </summary>
        private void BuildLanguageSelector(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Color", Color.Secondary);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(0, (string)GetLocalised["SelectLanguage"]);
                textBuilder.AddContent(1, " :");
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudSelect<CultureInfo>>(3);
            builder.AddComponentParameter(4, "style", "background-color: white; max-width: 15rem");
            builder.AddComponentParameter(5, "ToStringFunc", convertLanguage);
            builder.AddComponentParameter(6, "Value", SelectedLanguage);
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<CultureInfo>(this, value => SelectedLanguage = value));
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)BuildLanguageItems);
            builder.CloseComponent();
        }

        private void BuildLanguageItems(RenderTreeBuilder builder)
        {
            // Seven fixed culture names make up the dropdown. GetCultureInfo returns cached
            // read-only instances. The items add no text of their own, so each label comes from
            // convertLanguage.
            string[] languageCodes = { "en-GB", "en-US", "fr-FR", "de-DE", "es-ES", "it-IT", "zh-CN" };
            foreach (var languageCode in languageCodes)
            {
                // Reusing the same sequence numbers on each pass of the loop is how Blazor expects
                // repeated frames to be emitted.
                builder.OpenComponent<MudSelectItem<CultureInfo>>(0);
                builder.AddComponentParameter(1, "Value", CultureInfo.GetCultureInfo(languageCode));
                builder.CloseComponent();
            }
        }

        private void BuildFirmwareUpdatesPanel(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Class", "rounded-lg col-5");
            builder.AddComponentParameter(2, "Style", "background-color:white;");
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildFirmwareUpdatesList);
            builder.CloseComponent();
        }

        /// <summary>
        /// A dark header bar holding the localized title, then a list box of the update entries
        /// drawn through BuildFirmwareUpdateItem.
        /// </summary>
        private void BuildFirmwareUpdatesList(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bg-ion-black");
            builder.AddAttribute(2, "style", "color:white;padding:4px; overflow: auto");
            builder.AddContent(3, (string)GetLocalised["FirmwareUpdates"]);
            builder.CloseElement();

            builder.OpenComponent<DxListBox<SoftwareUpdateInfoModel, SoftwareUpdateInfoModel>>(4);
            builder.AddComponentParameter(5, "Data", FirmwareUpdatesList);
            builder.AddComponentParameter(6, "SelectionMode", ListBoxSelectionMode.Multiple);
            builder.AddComponentParameter(7, "style", "height: 100%");
            builder.AddComponentParameter(8, "Value", SelectedFirmwareUpdate);
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<SoftwareUpdateInfoModel>(this, value => SelectedFirmwareUpdate = value));
            // Supplied with Value and ValueChanged so the three form the usual bind triple the
            // component expects.
            builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<SoftwareUpdateInfoModel>>)(() => SelectedFirmwareUpdate));
            builder.AddComponentParameter(11, "ItemDisplayTemplate", (RenderFragment<ListBoxItemDisplayTemplateContext<SoftwareUpdateInfoModel>>)BuildFirmwareUpdateItem);
            builder.CloseComponent();
        }

        /// <summary>
        /// Each entry is a link to the item's WebLink, wrapping an inline image, then the title and
        /// upload date in a column. A MudDivider follows each link.
        /// </summary>
        private RenderFragment BuildFirmwareUpdateItem(ListBoxItemDisplayTemplateContext<SoftwareUpdateInfoModel> context) => builder =>
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "href", context.DataItem.WebLink);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex pa-2");
            builder.OpenElement(4, "img");
            // The Image bytes are embedded directly as a base64 data URL labelled as a bitmap, so
            // no separate request is made for the picture.
            builder.AddAttribute(5, "src", "data:image/bmp;base64, " + Convert.ToBase64String(context.DataItem.Image));
            builder.AddAttribute(6, "height", "70");
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "pa-2");
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "ion-blue-text d-block");
            builder.AddAttribute(11, "style", "margin-left:18px");
            builder.AddContent(12, context.DataItem.Title);
            builder.CloseElement();
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "ion-orange-text d-block");
            builder.AddAttribute(15, "style", "margin-left:18px;margin-top:8px");
            // "d" is the short-date pattern of the current culture, so the date format follows the
            // active language.
            builder.AddContent(16, context.DataItem.UploadDate.ToString("d"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<MudDivider>(17);
            builder.CloseComponent();
        };

        /// <summary>
        /// Each step is awaited in turn, so the checks run one after another and their snackbars
        /// appear in this order. AuthStateProvider must implement ICustomAuthStateProvider for the
        /// cast to be usable. Login comes first because its test-mode flag is read later.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var authStateProvider = AuthStateProvider as ICustomAuthStateProvider;
            if (!authStateProvider.LoggedIn)
            {
                await authStateProvider.LogInAsync();
            }

            // The current version is turned into its string form with a "v" prefix, for example
            // 1.2.3 becomes "v1.2.3".
            AppVersion = "v" + packageUpdater.CurrentAppVersion.ToString();

            await LoadLanguage();

            await CheckFirmwareWebAPIs();
            await CheckSoftwareUpdates();
            await CheckGastableUpdates();

            // Passes the provider's test-mode flag straight through to the package check.
            await CheckPackageUpdates(authStateProvider.IsTestMode());

            // A sign-in during the checks can replace this page; a replaced page must not listen for keys.
            if (disposed)
                return;
            // Keys are watched only once every check has finished, so F11 cannot start the
            // password flow while loading is still running.
            KeyboardWatcherService.SubscribeToKeys();
            KeyboardWatcherService.KeyboardEvent += OnKeyboardEvent;

            // LocalizedString converts implicitly to string for the shared page title.
            pageNavService.PageTitle = GetLocalised["Home"];

            // InvokeAsync runs the re-render on the component's dispatcher.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// ION Connect is queried first, then Panther, each adding a success snackbar when it
        /// reports new firmware. Both calls share one try block, so an exception from the first
        /// skips the second. Any exception ends the method quietly, so the steps after it still
        /// run.
        /// </summary>
        private async Task CheckFirmwareWebAPIs()
        {
            try
            {
                bool foundNewFirmware = await ionConnectWebService.FirmwareWebService.GetLatestWebFirmware();
                if (foundNewFirmware)
                {
                    Snackbar.Add(GetLocalised["NewFirmwareAvailable"] + ": ION Connect", Severity.Success);
                }
                foundNewFirmware = await pantherFirmwareWebService.FirmwareWebService.GetLatestWebFirmware();
                if (foundNewFirmware)
                {
                    Snackbar.Add(GetLocalised["NewFirmwareAvailable"] + ": Panther", Severity.Success);
                }
            }
            catch (Exception e)
            { }
        }
        /// <summary>
        /// Same pattern as the firmware check, for the Panther gastable only. An exception is
        /// swallowed and produces no snackbar.
        /// </summary>
        private async Task CheckGastableUpdates()
        {
            try
            {
                bool foundNewGastable = await pantherFirmwareWebService.GastableWebService.GetLatestWebGastable();
                if (foundNewGastable)
                {
                    Snackbar.Add(GetLocalised["NewGastableAvailable"] + ": Panther", Severity.Success);
                }
            }
            catch (Exception e)
            { }
        }

        /// <summary>
        /// If no settings are returned, neither the default cultures nor SelectedLanguage are
        /// changed. An empty or null LanguageCode falls back to "en-GB". Either branch sets the
        /// process-wide default cultures for new threads and then assigns SelectedLanguage, which
        /// fires OnLanguageChanged.
        /// </summary>
        private async Task LoadLanguage()
        {
            SoftwareSettingsModel softwareSettings = await SettingsHelper.LoadAppSettings();
            if (softwareSettings != null)
            {
                if (!string.IsNullOrEmpty(softwareSettings.LanguageCode))
                {
                    var cultureInfo = new CultureInfo(softwareSettings.LanguageCode);
                    CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                    CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
                    SelectedLanguage = cultureInfo;
                } else {
                    var cultureInfo = new CultureInfo("en-GB");
                    CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                    CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
                    SelectedLanguage = cultureInfo;
                }
            }
        }

        /// <summary>
        /// Fills FirmwareUpdatesList, the list shown in the update panel, from the update API.
        /// Entries are sorted newest first by UploadDate, and equal dates keep the API's order
        /// because OrderByDescending is stable.
        /// </summary>
        private async Task CheckSoftwareUpdates()
        {
            FirmwareUpdatesList.Clear();

            var tempList = (await softwareUpdateChecker.CheckSoftwareUpdates()).OrderByDescending(x => x.UploadDate);
            foreach (var software in tempList)
            {
                FirmwareUpdatesList.Add(software);
            }
        }

        /// <summary>
        /// If an update is found, the user is asked to confirm. Cancelling does nothing. Confirming
        /// installs the update for the WebApp platform.
        /// </summary>
        private async Task CheckPackageUpdates(bool testMode)
        {
            var updateFound = await packageUpdater.CheckPackageUpdate(testMode);

            if (updateFound)
            {
                DialogParameters<AreYouSureDialog> dialogParameters = new DialogParameters<AreYouSureDialog>
                {
                    { x => x.DialogTitleContent, new DialogTitleContent
                        {
                            Content=GetLocalised["AYSUpdateSWContent"],
                            Title=GetLocalised["AYSUpdateSWTitle"],
                        }
                    }
                };

                var ays = await DialogService.ShowAsync<AreYouSureDialog>("AYS", dialogParameters);
                // Awaiting Result blocks until the dialog closes, so the update starts only after
                // the user has answered.
                var aysResult = await ays.Result;
                if (aysResult.Canceled)
                {
                    //Don't update
                }
                else
                {
                    await packageUpdater.UpdatePackage(SoftwarePlatform.WebApp);
                }
            }
        }

        /// <summary>
        /// Reacts only to F11. The password dialog opens pre-filled with the three stored
        /// passwords. A null Data returns early, before the Canceled check. On accept, settings are
        /// loaded again so the freshest copy is saved, and only the three password fields are
        /// overwritten. A logout and login then applies the new values, followed by the firmware,
        /// software and package checks, though not the gastable check.
        /// </summary>
        private async void OnKeyboardEvent(object? sender, KeyboardEvents args)
        {
            if (args == KeyboardEvents.F11)
            {
                var settings = await SettingsHelper.LoadAppSettings();
                if (settings != null)
                {
                    IONPasswordDialogContent dialogContent = new IONPasswordDialogContent {
                        AdminPassword = settings.AdminMode,
                        TestPassword = settings.TestMode,
                        PantherServicePassword = settings.PantherServiceMode
                    };

                    DialogParameters<IONPasswordsDialog> dialogParameters = new DialogParameters<IONPasswordsDialog>();
                    dialogParameters.Add(x => x.DialogPasswords, dialogContent);

                    var ays = await DialogService.ShowAsync<IONPasswordsDialog>("STBE", dialogParameters);
                    var aysResult = await ays.Result;

                    if(aysResult.Data == null)
                    {
                        return;
                    }
                    if (aysResult.Canceled)
                    {
                        //Don't update
                    }
                    else
                    {
                        var passwords = aysResult.Data as IONPasswordDialogContent;
                        
                        settings = await SettingsHelper.LoadAppSettings();
                        if (settings != null)
                        {
                            settings.AdminMode = passwords.AdminPassword;
                            settings.TestMode = passwords.TestPassword;
                            settings.PantherServiceMode = passwords.PantherServicePassword;
                            
                            await SettingsHelper.SaveAppSettings(settings);
                            
                            var authStateProvider = (ICustomAuthStateProvider)AuthStateProvider;
                            authStateProvider.Logout();
                            // Logging in again can replace this page, so the disposed check that
                            // follows stops the rest of the checks from running on a torn-down
                            // component.
                            await authStateProvider.LogInAsync();
                            if (disposed)
                                return;

                            await CheckFirmwareWebAPIs();
                            await CheckSoftwareUpdates();

                            await CheckPackageUpdates(authStateProvider.IsTestMode());

                            await InvokeAsync(StateHasChanged);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns early in two cases: when no code is saved and "en-GB" is chosen, which matches
        /// the LoadLanguage default, and when the chosen code equals the saved one. Otherwise it
        /// asks for confirmation. On confirm it sets the default cultures, saves the code, tells
        /// the navigation service and re-renders. On cancel nothing is saved.
        /// </summary>
        private async void OnLanguageChanged(string language)
        {
            SoftwareSettingsModel model = await SettingsHelper.LoadAppSettings();
            if (model != null)
            {
                if(string.IsNullOrEmpty(model.LanguageCode) && language.Equals("en-GB")) {
                    return;
                }
                
                if(model.LanguageCode == language)
                    return;
                
                
                DialogParameters<AreYouSureDialog> dialogParameters = new DialogParameters<AreYouSureDialog>
                {
                    { x => x.DialogTitleContent, new DialogTitleContent
                        {
                            Content=GetLocalised["AYSChangeLanguage"],
                            Title=GetLocalised["AYSChangeLanguageTitle"],
                        }
                    }
                };

                var ays = await DialogService.ShowAsync<AreYouSureDialog>("AYS", dialogParameters);
                var aysResult = await ays.Result;
                if (aysResult.Canceled)
                {
                    //Don't update
                }
                else
                {
                    var cultureInfo = new CultureInfo(language);
                    CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                    CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
                    
                    model.LanguageCode = language;
                    
                    await SettingsHelper.SaveAppSettings(model);

                    pageNavService.CurrentLanguage = language;

                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        /// <summary>
        /// Set only in Dispose. It is read after long awaits in OnInitializedAsync and
        /// OnKeyboardEvent so that work started before disposal does not go on afterwards.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Marks the page as disposed, detaches this page's handler and then asks the watcher to
        /// stop listening for keys.
        /// </summary>
        void IDisposable.Dispose()
        {
            disposed = true;
            KeyboardWatcherService.KeyboardEvent -= OnKeyboardEvent;
            KeyboardWatcherService.UnsubscribeFromKeys();
        }
    }
}
