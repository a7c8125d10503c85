/*
 * Keeps a generated set of gas entries and shows a filtered view of them, narrowed by a
 * case-insensitive name search and a favourites-only flag. Assigning a new value to either filter
 * property reruns FilterGases, which rebuilds FilteredGasModels from AllGases and asks the page to
 * re-render. Toggling a favourite updates both the given row and the AllGases entry with the same
 * name.
 */
using ClosedXML.Excel;
using BrateNex.ClassLibrary.InstrumentModels;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.Connectivity;
using BrateNex.Database;
using BrateNex.FileStorage;
using BrateNex.Library.Services;
using BrateNex.PackageManager;
using MudBlazor;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Test_Scripts.Jalrevo;

namespace BrateNex.Library.Pages.Jalrevo;

public partial class JalrevoGastable : IDisposable
{
	[Inject] private ISnackbar Snackbar { get; set; }
	[Inject] private IStringLocalizer<Strings> GetLocalised { get; set; }
	[Inject] private PageNavigationService pageNavService { get; set; }
	[Inject] private ISQLCytaRenRepo dbContext { get; set; }


	private List<JalrevoGastableModel> AllGases = new (); // Your dataset  
	private List<JalrevoGastableModel> FilteredGasModels = new (); // Filtered dataset  
	private MudTable<JalrevoGastableModel> GastableTable;

	private string currentGastableName = "Standard V1";
	private bool ShowGastableProgress;
	private int GastableProgress;
	private bool filterFavourites;


    private string gasNameSearchText = "";

	/// <summary>
	/// The setter refilters only when the value changes, so re-binding the same value does not
	/// rebuild the list.
	/// </summary>
	public bool FilterFavourites
	{
		get => filterFavourites;
		set
		{
			if (filterFavourites != value)
			{
				filterFavourites = value;
				FilterGases();
			}
		}
	}

	public string GasNameSearchText
	{
		get => gasNameSearchText;
		set
		{
			if (gasNameSearchText != value)
			{
				gasNameSearchText = value;
				FilterGases();
			}
		}
	}

    protected override async void OnInitialized()
    {
        pageNavService.PageTitle = "Jalrevo Gastable";

		AllGases = GastableGenerator.GenerateTestGases(500);
		// Until the first filter runs, both fields refer to the same list instance; FilterGases
		// then assigns a new list built with ToList.
		FilteredGasModels = AllGases;
	}
	
	/// <summary>
	/// A null, empty or whitespace-only search counts as no search. Otherwise names are matched by
	/// substring ignoring case, so "ox" matches both "Oxygen" and "Carbon dioxide".
	/// </summary>
	private async void FilterGases()
	{
	    // Filter by gas name text
	    if (string.IsNullOrWhiteSpace(GasNameSearchText))
	    {
	        if (filterFavourites)
	        {
	            FilteredGasModels = AllGases.Where(x => x.Favourite == filterFavourites).ToList();
            }
	        else
	        {
	            FilteredGasModels = AllGases.ToList();
            }
	        
	    }
	    else
	    {
	        if (filterFavourites)
	        {
	            FilteredGasModels = AllGases.Where(g => g.GasName
	           .Contains(GasNameSearchText, StringComparison.OrdinalIgnoreCase) && g.Favourite == filterFavourites)
		       .ToList();
            }
	        else
	        {
	            FilteredGasModels = AllGases
	           .Where(g => g.GasName
	           .Contains(GasNameSearchText, StringComparison.OrdinalIgnoreCase))
		       .ToList();
			}
        }

	    // The re-render is routed through InvokeAsync so StateHasChanged runs on the component's
	    // dispatcher.
	    await InvokeAsync(StateHasChanged);
	}

    /// <summary>
    /// Changing a favourite does not refilter, so a row that is unfavourited while the favourites
    /// filter is on stays listed until the next filter.
    /// </summary>
    private async void OnFilterFavouriteGas(JalrevoGastableModel gastableModel, bool filter)
    {
		gastableModel.Favourite = filter;


		// find the item in all gases and set it there as well
		var foundGastedModel = AllGases.FirstOrDefault(x => x.GasName == gastableModel.GasName);

		if (foundGastedModel == null)
		{
			return;	
		}

		foundGastedModel.Favourite = filter;
    }

    private async void OnExportGastable()
	{
    }
	private async void OnLoadGastable()
	{
	}
	private async void OnCreateCustomTable()
	{
		
	}

	private async void OnSaveGastable()
	{
	}

    private async void SendGastable()
	{
    }

    void IDisposable.Dispose()
	{
    }
}
