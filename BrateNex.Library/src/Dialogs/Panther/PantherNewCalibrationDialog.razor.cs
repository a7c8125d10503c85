/*
 * Shows a MudBlazor dialog that collects a calibration name, operator, gas, calibration type and a
 * numeric value, then returns them as a PantherNewCalibrationModel. On initialisation it builds a
 * gas-table helper from the injected repository and loads the table matching the connected
 * instrument's gastable version. From that table it fills a sorted list of gas names and defaults
 * the selection to Helium. The render tree is built by hand, and each input writes back into
 * CalibrationModel through its ValueChanged callback. Create validates the form through a captured
 * MudForm reference, looks up the response factor and molecular weight of the chosen gas in the
 * loaded table, and closes the dialog with the model as its result.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Connectivity.Services;
using BrateNex.Database;
using BrateNex.Library.Helpers;
using BrateNex.Library.Helpers.Panther;
using BrateNex.Library.Models.Panther;
using BrateNex.Library.Resources.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Data;
using static BrateNex.ClassLibrary.InstrumentModels.Panther.PantherEnums;

namespace BrateNex.Library.Dialogs.Panther
{
    public class PantherNewCalibrationDialog : ComponentBase
    {
        private const string GasSelectIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.49 2 2 6.49 2 12s4.49 10 10 10 10-4.49 10-10S17.51 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8zm3-8c0 1.66-1.34 3-3 3s-3-1.34-3-3 1.34-3 3-3 3 1.34 3 3z\"/>";

        private const string DialogStyle = "<style>\r\n    .selected {\r\n        background-color: #1E88E5 !important;\r\n    }\r\n\r\n        .selected > td {\r\n            color: white !important;\r\n        }\r\n\r\n            .selected > td .mud-input {\r\n                color: white !important;\r\n            }\r\n</style>\r\n\r\n";

        [Inject]
        private IConnectionManager connectionManager { get; set; } = default!;

        [Inject]
        private ISQLCytaRenRepo dbContext { get; set; } = default!;

        [Inject]
        private IStringLocalizer<Strings> GetLocalised { get; set; } = default!;

        public PantherNewCalibrationModel CalibrationModel { get; set; } = new();

        /// <summary>
        /// Drives both the label above the numeric field and its unit text. With false they read
        /// "Leak Rate" and "cc/s", with true "Span Gas" and "ppm". The Leak and Span buttons set it
        /// together with CalibrationModel.PantherCalType, so the two stay in step once either
        /// button has been pressed.
        /// </summary>
        public bool _SpanCalSelected { get; set; } = false;

        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

        private string CalNameFailReason { get; set; } = "";

        private string CalNameValidationText { get; set; } = "";

        /// <summary>
        /// Set by the component reference capture in BuildRenderTree, so it is only usable after
        /// the first render. Submit relies on it for validation.
        /// </summary>
        MudForm form = null!;

        private GastableHelper GastableHelper = null!;

        /// <summary>
        /// Holds the gas table for the connected instrument's version and stays null until
        /// InitialiseGastable finishes. Both of its readers check for null first.
        /// </summary>
        private DataTable ActiveGastable = null!;

        /// <summary>
        /// Sequence numbers are fixed literals per position so the renderer can diff frames between
        /// renders. Gaps are allowed, but each number must stay tied to one position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, DialogStyle);
            builder.OpenComponent<MudDialog>(1);
            builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(3, "\r\n        New Calibration\r\n        ");
                content.OpenComponent<MudForm>(4);
                content.AddAttribute(5, "ChildContent", (RenderFragment)(formContent =>
                {
                    AddLabel(formContent, 6, "Calibration Name");
                    // AddTextField uses sequence through sequence + 4, so the name field takes
                    // 7–11 and the operator field 14–18. Neither range collides with the labels at
                    // 13 and 20.
                    AddTextField(formContent, 7, ValidateCalibrationName, CalibrationModel.CalName, value => CalibrationModel.CalName = value);

                    AddLabel(formContent, 13, "Operator Name");
                    AddTextField(formContent, 14, ValidateOperator, CalibrationModel.Operator, value => CalibrationModel.Operator = value);

                    AddLabel(formContent, 20, "Calibration Gas");
                    formContent.OpenComponent<MudSelect<string>>(21);
                    formContent.AddComponentParameter(22, "Variant", Variant.Outlined);
                    formContent.AddComponentParameter(23, "AdornmentIcon", GasSelectIcon);
                    formContent.AddComponentParameter(24, "AdornmentColor", Color.Primary);
                    formContent.AddComponentParameter(25, "Adornment", Adornment.Start);
                    formContent.AddComponentParameter(26, "Value", CalibrationModel.SelectedGas);
                    formContent.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CalibrationModel.SelectedGas = value));
                    formContent.AddAttribute(28, "ChildContent", (RenderFragment)(items =>
                    {
                        foreach (string gasName in CalibrationModel.GasNames)
                        {
                            // The same sequence number is reused on every loop pass, which is how
                            // repeated frames from one source position are expected to appear to
                            // the diffing.
                            items.OpenComponent<MudSelectItem<string>>(29);
                            items.AddComponentParameter(30, "Value", gasName);
                            items.CloseComponent();
                        }
                    }));
                    formContent.CloseComponent();

                    AddLabel(formContent, 32, "Calibration Type");
                    formContent.OpenElement(33, "div");
                    formContent.AddAttribute(34, "style", "display: inline-flex; flex-direction: row;");
                    formContent.OpenComponent<MudButton>(36);
                    formContent.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SetLeakCal));
                    formContent.AddComponentParameter(38, "Color", Color.Secondary);
                    formContent.AddComponentParameter(39, "Variant", Variant.Filled);
                    formContent.AddComponentParameter(40, "style", "margin-right:24px");
                    formContent.AddAttribute(41, "ChildContent", (RenderFragment)(text => text.AddContent(42, "Leak Calibration")));
                    formContent.CloseComponent();
                    formContent.OpenComponent<MudButton>(44);
                    formContent.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SetSpanCal));
                    formContent.AddComponentParameter(46, "Color", Color.Secondary);
                    formContent.AddComponentParameter(47, "Variant", Variant.Filled);
                    formContent.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, "Span Calibration")));
                    formContent.CloseComponent();
                    formContent.CloseElement();

                    formContent.OpenElement(51, "div");
                    formContent.OpenElement(53, "span");
                    formContent.AddAttribute(54, "class", "ion-blue-text");
                    formContent.AddContent(56, _SpanCalSelected ? "Span Gas" : "Leak Rate");
                    formContent.CloseElement();
                    formContent.CloseElement();

                    formContent.OpenElement(58, "div");
                    formContent.AddAttribute(59, "class", "col-3");
                    formContent.OpenComponent<MudNumericField<double?>>(61);
                    formContent.AddComponentParameter(62, "FullWidth", false);
                    formContent.AddComponentParameter(63, "Variant", Variant.Filled);
                    formContent.AddComponentParameter(64, "Adornment", Adornment.End);
                    formContent.AddComponentParameter(65, "AdornmentText", _SpanCalSelected ? "ppm" : "cc/s");
                    // This message is shown when the field is empty, because Required rejects a
                    // null value before any custom validation runs.
                    formContent.AddComponentParameter(66, "RequiredError", (string)GetLocalised["NumberIsZero"]);
                    formContent.AddComponentParameter(67, "Required", true);
                    // Null skips ValidateNumber and is left to Required. A present value goes
                    // through ValidateNumber, which rejects only zero, so a negative value such as
                    // -2.5 passes.
                    formContent.AddComponentParameter(68, "Validation", new Func<double?, IEnumerable<string>>(num => num.HasValue ? ValidateNumber(num.Value) : Array.Empty<string>()));
                    formContent.AddComponentParameter(69, "Value", CalibrationModel.SpanConcentration);
                    formContent.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => CalibrationModel.SpanConcentration = value));
                    formContent.CloseComponent();
                    formContent.CloseElement();
                }));
                // Captures the MudForm instance into the form field after it renders, which is
                // what lets Submit call Validate and read IsValid.
                content.AddComponentReferenceCapture(71, reference => form = (MudForm)reference);
                content.CloseComponent();
            }));
            builder.AddAttribute(72, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(73);
                actions.AddComponentParameter(74, "Color", Color.Error);
                actions.AddComponentParameter(75, "Variant", Variant.Filled);
                actions.AddComponentParameter(76, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(77, "ChildContent", (RenderFragment)(text => text.AddContent(78, "Cancel")));
                actions.CloseComponent();
                actions.OpenComponent<MudButton>(80);
                actions.AddComponentParameter(81, "Color", Color.Success);
                actions.AddComponentParameter(82, "Variant", Variant.Filled);
                actions.AddComponentParameter(83, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(84, "ChildContent", (RenderFragment)(text => text.AddContent(85, "Create")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private static void AddLabel(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.AddMarkupContent(sequence, $"<div><span class=\"ion-blue-text\">{text}</span></div>\r\n                    ");
        }

        /// <summary>
        /// Renders a filled MudTextField bound through the given getter value and setter. Its
        /// validation delegate is passed straight to MudBlazor, which shows every message the
        /// delegate yields.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, Func<string, IEnumerable<string>> validation, string value, Action<string> setValue)
        {
            builder.OpenComponent<MudTextField<string>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Variant", Variant.Filled);
            builder.AddComponentParameter(sequence + 2, "Validation", validation);
            builder.AddComponentParameter(sequence + 3, "Value", value);
            builder.AddComponentParameter(sequence + 4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs before OnInitializedAsync. GasNames is set to an empty list so the gas select can
        /// render while the table is still loading.
        /// </summary>
        protected override void OnInitialized()
        {
            GastableHelper = new(dbContext);
            CalibrationModel.GasNames = [];
        }

        /// <summary>
        /// The first render can happen while this awaits, showing an empty gas list. Helium is only
        /// selected after the table has loaded and the names are filled in.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await InitialiseGastable();

            CalibrationModel.SelectedGas = "Helium";
        }

        private async Task InitialiseGastable()
        {
            // The database check is awaited before the table load, so the load runs only after the
            // check has finished.
            await GastableHelper.CheckDatabaseInit();
            ActiveGastable = await GastableHelper.LoadGastableFromDatabaseAsync(Convert.ToDouble(connectionManager.ConnectedPanther.PantherMetaData.GastableVersion));
            PopulateDetectionGases();
        }

        private void PopulateDetectionGases()
        {
            // If loading returned null, GasNames keeps the empty list from OnInitialized.
            if (ActiveGastable != null)
            {
                List<string> allGases = [];

                foreach (DataRow row in ActiveGastable.Rows)
                {
                    // A null cell value falls back to an empty string, so every row still adds
                    // exactly one entry.
                    allGases.Add(row["English Gas Name"].ToString()??"");
                }

                // Sorted with the default string comparer, so the dropdown order does not depend
                // on row order in the table.
                CalibrationModel.GasNames = allGases.Order().ToList();
            }
        }

        private async Task Submit()
        {
            // Runs every field's validation delegate. If any field yields a message, IsValid is
            // false and the dialog stays open showing the errors.
            await form.Validate();

            if (form.IsValid)
            {

                // The table is scanned twice, once for the response factor (true) and once for the
                // molecular weight (false). Each value falls back to 0 when the gas or its column
                // cannot be found.
                CalibrationModel.GastableEntry = new(
                    CalibrationModel.SelectedGas,
                    GetRFMWGasInfo(CalibrationModel.SelectedGas,true),
                    GetRFMWGasInfo(CalibrationModel.SelectedGas, false)
                    );

                // The model instance itself is passed as the result data for the caller.
                MudDialog.Close(DialogResult.Ok(CalibrationModel));
            }
        }

        private async void Cancel()
        {
            MudDialog.Cancel();
        }

        private void SetLeakCal()
        {
            _SpanCalSelected = false;
            CalibrationModel.PantherCalType = PantherCalType.LEAK;
        }
        private void SetSpanCal()
        {
            _SpanCalSelected = true;
            CalibrationModel.PantherCalType = PantherCalType.CONCENTRATION;
        }

        /// <summary>
        /// Each check is independent, so one input can yield several messages. For example, an
        /// empty name yields the empty-field message and may also yield others from the later
        /// checks.
        /// </summary>
        private IEnumerable<string> ValidateCalibrationName(string str)
        {
            if(string.IsNullOrEmpty(str))
            {
                yield return GetLocalised["FieldEmpty"];
            }
            // The alphanumeric message is added when the helper returns false.
            if (!RegExHelper.CheckStringForNonAlphaNumerics(str))
            {
                yield return GetLocalised["CharsAlphaNumeric"];
            }
            // Queries the repository using CalibrationModel.CalName, rather than the str argument,
            // together with the connected instrument's serial number.
            if (dbContext.PantherCalibration.CheckForExistingGascheckCalibrationFile(CalibrationModel.CalName, connectionManager.ConnectedPanther.SerialNo))
            {
                yield return GetLocalised["CalNameExists"];
            }
        }

        private IEnumerable<string> ValidateOperator(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                yield return GetLocalised["FieldEmpty"];
            }
            if (!RegExHelper.CheckStringForNonAlphaNumerics(str))
            {
                yield return GetLocalised["CharsAlphaNumeric"];
            }
        }

        private IEnumerable<string> ValidateNumber(double num)
        {
            if (num == 0)
            {
                yield return GetLocalised["NumberIsZero"];
            }
        }

        /// <summary>
        /// Looks for a row where any cell, in any column, matches gasName ignoring case. It then
        /// returns the parsed value from the first column whose name contains "Response Factor" (RF
        /// true) or "Molecular Weight" (RF false). It returns 0 when there is no table, no matching
        /// row or no such column.
        /// </summary>
        private double GetRFMWGasInfo(string gasName,bool RF)
        {
            if (ActiveGastable != null)
            {
                // i tracks the index of the current row and advances after each row. For example,
                // if "helium" matches a cell in the fourth row, i is 3 and Rows[3] is the row that
                // is read.
                int i = 0;

                foreach (DataRow row in ActiveGastable.Rows)
                {
                    foreach (var item in row.ItemArray)
                    {
                        if (string.Equals(gasName, item.ToString()??"", StringComparison.OrdinalIgnoreCase))
                        {
                            if(RF)
                            {
                                foreach (DataColumn column in ActiveGastable.Columns)
                                {
                                    if (column.ColumnName.Contains("Response Factor"))
                                    {
                                        // Field<string> reads the cell as a string, so the column
                                        // has to hold string values for this read to succeed.
                                        string retString = ActiveGastable.Rows[i].Field<string>(column);
                                        return StringToDoubleInvariant(retString);
                                    }
                                }
                            }
                            else
                            {
                                foreach (DataColumn column in ActiveGastable.Columns)
                                {
                                    if (column.ColumnName.Contains("Molecular Weight"))
                                    {
                                        string retString = ActiveGastable.Rows[i].Field<string>(column);
                                        return StringToDoubleInvariant(retString);
                                    }
                                }
                            }
                        }
                    }
                    i++;
                }
            }

            return 0;
        }

        /// <summary>
        /// Turns a table text value into a double, returning 0 for null, empty or unparsable text.
        /// </summary>
        private double StringToDoubleInvariant(string _doubleTxt)
        {
            if (string.IsNullOrEmpty(_doubleTxt))
                return 0;
            // Force parsing to accept '.' as decimal point separator
            _doubleTxt = _doubleTxt.Replace(',', '.');
            if (double.TryParse(_doubleTxt, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double retDouble))
                return retDouble;
            return 0;
        }
    }
}
