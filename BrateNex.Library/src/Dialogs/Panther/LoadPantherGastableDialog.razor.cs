/*
 * Shows a modal dialog where the user picks one gas table version from a list the caller supplies,
 * then returns that choice. The MudBlazor dialog instance cascaded into the component is what
 * closes it. Load closes it with an Ok result carrying the selected string, and Cancel closes it
 * as canceled. OnInitialized preselects the first version before the first render. From then on,
 * the select's change callback keeps the selection property in step with what the user picks.
 */
using BrateNex.Library.Resources.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BrateNex.Library.Dialogs.Panther
{
public class LoadPantherGastableDialog : ComponentBase
    {
    /// <summary>
    /// SVG path markup passed as the Icon parameter of the MudIcon in the dialog title.
    /// </summary>
    private const string UploadFileIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zm4 18H6V4h7v5h5v11zM8 15.01l1.41 1.41L11 14.84V19h2v-4.16l1.59 1.59L16 15.01 12.01 11z\"/>";

    /// <summary>
    /// Holds the current choice. It stays null when GastableVersions is empty, and in that case
    /// Load returns null as its result data.
    /// </summary>
    private string SelectedGastableVersion { get; set; }
    /// <summary>
    /// Cascaded by MudBlazor when the dialog is shown through its dialog service. Cancel and
    /// LoadGastable use it to close the dialog and hand a result back to the opener.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    /// <summary>
    /// Supplied by the opener. Order matters, because the first entry becomes the default
    /// selection.
    /// </summary>
    [Parameter] public List<string> GastableVersions { get; set; } = new();
    [Inject] IStringLocalizer<Strings> GetLocalised { get; set; }  = default!;

    /// <summary>
    /// Builds the tree by hand: one MudDialog with three fragments for the title, the content and
    /// the actions. Sequence numbers are fixed per source position so that diffing can match nodes
    /// between renders. The loop reuses 18 to 21 for every item because all items come from the
    /// same code position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.OpenComponent<MudText>(2);
            titleBuilder.AddComponentParameter(3, "Typo", Typo.h6);
            titleBuilder.AddComponentParameter(4, "Color", Color.Primary);
            titleBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.OpenComponent<MudIcon>(6);
                textBuilder.AddComponentParameter(7, "Icon", UploadFileIcon);
                textBuilder.AddComponentParameter(8, "Class", "mr-3 mb-n1");
                textBuilder.AddComponentParameter(9, "Color", Color.Primary);
                textBuilder.CloseComponent();
                textBuilder.AddContent(11, (string)GetLocalised["LoadGasTable"]);
            }));
            titleBuilder.CloseComponent();
        }));
        builder.AddAttribute(12, "DialogContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<MudSelect<string>>(13);
            contentBuilder.AddComponentParameter(14, "Label", (string)GetLocalised["SelectGasTableVersion"]);
            contentBuilder.AddComponentParameter(15, "Value", SelectedGastableVersion);
            // Created with this component as the receiver. After the value is stored, the
            // component re-renders and passes the new Value back down to the select.
            contentBuilder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedGastableVersion = value));
            contentBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(itemsBuilder =>
            {
                // One MudSelectItem per version, each showing its own text. An empty list yields a
                // select with no options.
                foreach (var version in GastableVersions)
                {
                    itemsBuilder.OpenComponent<MudSelectItem<string>>(18);
                    itemsBuilder.AddComponentParameter(19, "Value", version);
                    itemsBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.AddContent(21, version);
                    }));
                    itemsBuilder.CloseComponent();
                }
            }));
            contentBuilder.CloseComponent();
        }));
        builder.AddAttribute(22, "DialogActions", (RenderFragment)(actionsBuilder =>
        {
            actionsBuilder.OpenComponent<MudButton>(23);
            actionsBuilder.AddComponentParameter(24, "Color", Color.Error);
            actionsBuilder.AddComponentParameter(25, "Variant", Variant.Filled);
            actionsBuilder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actionsBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(28, (string)GetLocalised["Cancel"]);
            }));
            actionsBuilder.CloseComponent();
            actionsBuilder.OpenComponent<MudButton>(30);
            actionsBuilder.AddComponentParameter(31, "Color", Color.Success);
            // Load passes the current selection, which may be null, back to the caller.
            actionsBuilder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadGastable));
            actionsBuilder.AddComponentParameter(33, "Variant", Variant.Filled);
            actionsBuilder.AddAttribute(34, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(35, (string)GetLocalised["Load"]);
            }));
            actionsBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once before the first render, after parameters are set, so the select starts on the
    /// first entry. For example, versions ["A","B"] preselect "A". Later parameter updates do not
    /// reset the choice.
    /// </summary>
    protected override void OnInitialized()
    {
        base.OnInitialized();
        if (GastableVersions.Any())
        {
            SelectedGastableVersion = GastableVersions.First();
        }
    }

    /// <summary>
    /// Closes with a canceled DialogResult, so the opener sees Canceled and gets no data.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();

    private void LoadGastable()
    {
        // DialogResult.Ok wraps the selected version as the data the opener reads after awaiting
        // the dialog's result.
        MudDialog.Close(DialogResult.Ok(SelectedGastableVersion));
    }
}
}
