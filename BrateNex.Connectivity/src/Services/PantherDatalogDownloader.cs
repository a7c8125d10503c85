/*
 * Downloads and deletes datalogs stored on a connected Panther, driving each step from the
 * instrument's replies relayed through IConnectionManager. A download sends DownloadStart, then
 * collects a length packet and body packets, acknowledging each one. On the DownloadStop response
 * it parses the text into timestamped readings, saves them and moves to the next queued datalog.
 * Deletions also go one request per confirmation, and in delete-after mode each downloaded datalog
 * is deleted before the next download. Progress and completion are reported through events, with
 * one datalog active at a time.
 */
using static BrateNex.Connectivity.Helpers.PacketTypes;
using BrateNex.Connectivity.Models.Panther;
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Database;
using BrateNex.FileStorage;
using System.Globalization;
using System.Text;

namespace BrateNex.Connectivity.Services;

public class PantherDatalogDownloader : IDisposable
{
    /// <summary>
    /// The datalog currently being downloaded or deleted; the progress, completion and deletion
    /// steps all act on it.
    /// </summary>
    private PantherAvailableDatalogGridModel _activeDatalog;
    /// <summary>
    /// Queue of datalogs still to download; its head is the next one requested.
    /// </summary>
    private List<PantherAvailableDatalogGridModel> DatalogsToDownloadList = new List<PantherAvailableDatalogGridModel>();
    private List<PantherAvailableDatalogGridModel> DatalogsToDeleteList = new List<PantherAvailableDatalogGridModel>(); // New list for deletions

    private readonly ISQLCytaRenRepo _dbContext;
    private readonly IFileService _fileStorage;
    private readonly IConnectionManager _connectionManager;

    /// <summary>
    /// Characters of datalog body received so far, measured against datalogSize for progress.
    /// </summary>
    private int datalogDataCounter;
    /// <summary>
    /// Expected body length taken from the first DownloadStart packet; zero means that header
    /// packet has not arrived yet.
    /// </summary>
    private int datalogSize;
    private StringBuilder datalogStrBuilder = new StringBuilder();
    /// <summary>
    /// When true, each downloaded datalog is deleted from the instrument before the next download
    /// starts.
    /// </summary>
    private bool _deleteAfter;

    #region Public Events

    public event EventHandler<string>? PantherSyncUpdateEvent;
    public event EventHandler<PantherConnectionData>? PantherSyncedEvent;
    public event EventHandler<PantherAvailableDatalogGridModel>? PantherDatalogProgressUpdateEvent;
    public event EventHandler? PantherDatalogsDownloadedEvent;
    public event EventHandler<PantherAvailableDatalogGridModel>? PantherDatalogDeletedEvent;
    public event EventHandler? PantherDatalogsTimedOutEvent;
    public event EventHandler? AllDatalogsDeletedEvent;

    #endregion

    public PantherDatalogDownloader(IConnectionManager connectionManager, IFileService fileStorage, ISQLCytaRenRepo dbContext)
    {
        _connectionManager = connectionManager;
        _dbContext = dbContext;
        _fileStorage = fileStorage;

        // These subscriptions last until Dispose removes them, so a replaced downloader stops
        // reacting.
        _connectionManager.PantherResponseReceivedEvent += ResponseReceivedAsync;
        _connectionManager.PantherDataReceivedEvent += DataReceivedAsync;
    }

    /// <summary>
    /// The list must not be empty, since First() throws on an empty sequence. The queue gets its
    /// own copy, so removing finished items leaves the caller's list intact.
    /// </summary>
    public async Task DownloadPantherDatalogs(List<PantherAvailableDatalogGridModel> datalogs, bool deleteAfter)
    {
        _deleteAfter = deleteAfter;

        if (DatalogsToDownloadList.Any())
        {
            DatalogsToDownloadList.Clear();
        }

        DatalogsToDownloadList = new List<PantherAvailableDatalogGridModel>(datalogs);

        await DownloadPantherDatalog(datalogs.First());
    }

    /// <summary>
    /// Resets the counters and buffer, makes the datalog active, then asks the instrument to start
    /// sending it. The datalog is identified by its StartTime with slashes, colons and spaces
    /// removed, so a time part "12:30:05" becomes "123005".
    /// </summary>
    private async Task DownloadPantherDatalog(PantherAvailableDatalogGridModel datalog)
    {
        //Clear datalog data
        datalogSize = 0;
        datalogDataCounter = 0;
        datalogStrBuilder.Clear();

        _activeDatalog = datalog;

        string dateTime = datalog.StartTime.Replace("/", "");
        dateTime = dateTime.Replace(":", "");
        dateTime = dateTime.Replace(" ", "");

        await _connectionManager.WriteDataToPanther(new DataPacketFormat
        {
            Command = PantherEnums.InstrumentCommand.DownloadStart,
            Data = dateTime
        });
    }

    /// <summary>
    /// The first packet with data after a reset sets the expected length, and every later packet is
    /// body text appended to the buffer. Each packet, header or body, is answered with a
    /// DownloadStart ACK.
    /// </summary>
    private async Task DatalogPacketReceived(ReceivedDataPacket dataPacket)
    {
        if (datalogSize == 0)
        {
            if (!String.IsNullOrEmpty(dataPacket.DataPacket.Data))
            {
                datalogSize = Convert.ToInt32(dataPacket.DataPacket.Data, CultureInfo.InvariantCulture);
            }
        }
        else
        {
            datalogStrBuilder.Append(dataPacket.DataPacket.Data);
            datalogDataCounter += dataPacket.DataPacket.Data.Length;
            CalculateDatalogUpdateProgress();
        }

        //Acknowledge Response to Panther
        await _connectionManager.WriteResponseToPanther(new ResponsePacketFormat
        {
            Command = PantherEnums.InstrumentCommand.DownloadStart,
            Response = PantherEnums.ResponseFormat.ACK
        });
    }

    /// <summary>
    /// Worked example: 250 of 1000 characters gives 0.25, shown as 25. One of 8 gives 12.5, which
    /// rounds away from zero to 13.
    /// </summary>
    private void CalculateDatalogUpdateProgress()
    {
        if (_activeDatalog != null & datalogSize > 0)
        {
            decimal divValue = (decimal)datalogDataCounter / datalogSize;
            var result = (int)Math.Round((divValue * 100), MidpointRounding.AwayFromZero);
            _activeDatalog.Progress = result;
            PantherDatalogProgressUpdateEvent?.Invoke(this, _activeDatalog);
        }
    }

    /// <summary>
    /// Runs on the DownloadStop response. The buffer holds pairs of a seconds offset and a reading,
    /// separated by commas or semicolons, and each offset is added to the datalog's StartTime to
    /// build its timestamp. For example "0,1.5;10,1.6;" gives two records, the second 10 seconds
    /// after StartTime.
    /// </summary>
    private async Task DatalogSentComplete()
    {
        List<PantherDatalog> DatalogList = new List<PantherDatalog>();
        _activeDatalog.Progress = 100;

        string[] datalogData = datalogStrBuilder.ToString().Split(',', ';');

        // i is advanced by one pair per pass. A record that fails to parse is dropped, and so is the
        // empty trailing element left by a final separator.
        for (int i = 0; i < datalogData.Length; i += 2)
        {
            //Get datalog reading & datetime
            PantherDatalog datalog = new PantherDatalog();

            try
            {
                // StartTime is read as en-GB while the numbers use the invariant culture, so the
                // decimal separator is a dot whatever the device locale.
                var date = DateTime.Parse(_activeDatalog.StartTime, CultureInfo.CreateSpecificCulture("en-GB")) + TimeSpan.FromSeconds(Convert.ToDouble(datalogData[i], CultureInfo.InvariantCulture));
                datalog.TimeStamp = date.ToString("G", CultureInfo.CreateSpecificCulture("en-GB"));
                datalog.Reading = Convert.ToDouble(datalogData[i + 1], CultureInfo.InvariantCulture);
                DatalogList.Add(datalog);
            }
            catch (Exception)
            {
                //Parsing failed.
            }
        }

        //Save datalog for graphing on Downloader page
        if (DatalogList.Any())
        {
            // The datalog is saved only if it is still listed as available. It is then removed
            // from the available list, and it leaves the download queue in every case, so the
            // next First() picks the following datalog.
            var mdl = _connectionManager.ConnectedPanther.AvailableDatalogs.FirstOrDefault(x => x.StartTime == _activeDatalog.StartTime);
            if (mdl != null)
            {
                await _fileStorage.PantherStorageHelper.SavePantherMasterDatalog(mdl, _connectionManager.ConnectedPanther.SerialNo);
                await _fileStorage.PantherStorageHelper.SavePantherDatalog(DatalogList, _connectionManager.ConnectedPanther.SerialNo, _activeDatalog.StartTime);

                _connectionManager.ConnectedPanther.AvailableDatalogs.Remove(mdl);
            }
        }

        DatalogsToDownloadList.Remove(_activeDatalog);

        //Update listener that datalog has been transferred.
        datalogDataCounter = 0;
        datalogSize = 0;

        DatalogList.Clear();

        //Start Deleting Datalogs
        if (_deleteAfter)
        {
            // With delete-after on, the datalog just downloaded is deleted, and DatalogDeleted
            // resumes the download queue once the instrument confirms.
            await DeleteDatalog(_activeDatalog);
            return;
        }

        if (DatalogsToDownloadList.Any())
        {
            await DownloadPantherDatalog(DatalogsToDownloadList.First());
        }
        else
        {
            PantherDatalogsDownloadedEvent?.Invoke(this, null);
        }
    }

    /// <summary>
    /// Delete-only mode: clearing _deleteAfter makes each deletion get reported and keeps the
    /// download queue from resuming. The list must not be empty.
    /// </summary>
    public async Task DeletePantherDatalogs(List<PantherAvailableDatalogGridModel> datalogs)
    {
        _deleteAfter = false;
        DatalogsToDeleteList.Clear();
        DatalogsToDeleteList = new List<PantherAvailableDatalogGridModel>(datalogs);

        await DeleteDatalog(DatalogsToDeleteList.First());
    }

    /// <summary>
    /// Also called by delete-after mode without using the delete queue. The instrument identifies
    /// the datalog by the same stripped StartTime that DownloadStart uses.
    /// </summary>
    public async Task DeleteDatalog(PantherAvailableDatalogGridModel datalog)
    {
        _activeDatalog = datalog;

        string dateTime = datalog.StartTime.Replace("/", "");
        dateTime = dateTime.Replace(":", "");
        dateTime = dateTime.Replace(" ", "");

        await _connectionManager.WriteDataToPanther(new DataPacketFormat
        {
            Command = PantherEnums.InstrumentCommand.DeleteDatalog,
            Data = dateTime
        });
    }

    /// <summary>
    /// Deletes the queued datalogs one by one. Delete-only mode reports each deleted datalog, and
    /// when none are left delete-after mode resumes the download queue.
    /// </summary>
    private async Task DatalogDeleted()
    {
        if (DatalogsToDeleteList.Any())
        {
            // In delete-after mode this list is empty, so nothing is removed and the flow falls
            // through to the download queue.
            DatalogsToDeleteList.Remove(_activeDatalog);
        }

        if (!_deleteAfter)
        {
            PantherDatalogDeletedEvent?.Invoke(this, _activeDatalog);
        }

        if (DatalogsToDeleteList.Any())
        {
            await DeleteDatalog(DatalogsToDeleteList.First());
            return;
        }

        if (!_deleteAfter)
        {
            return;
        }

        if (DatalogsToDownloadList.Any())
        {
            await DownloadPantherDatalog(DatalogsToDownloadList.First());
        }
        else
        {
            PantherDatalogsDownloadedEvent?.Invoke(this, null);
        }
    }

    public async Task DeleteAllDatalogs()
    {
        // Completion arrives as an EraseAllDatalog response, which raises AllDatalogsDeletedEvent.
        await _connectionManager.WriteCommandToPanther(new CommandPacketFormat
        {
            Command = PantherEnums.InstrumentCommand.EraseAllDatalog
        });
    }

    private void AllDatalogsDeleted()
    {
        AllDatalogsDeletedEvent?.Invoke(this, null);
    }

    private async void DataReceivedAsync(object? sender, ReceivedDataPacket dataPacket)
    {
        // Only DownloadStart data packets are handled; other or unparsable commands are ignored.
        if (Enum.TryParse<PantherEnums.InstrumentCommand>(dataPacket.DataPacket.Cmd, out var success))
        {
            switch (success)
            {
                case PantherEnums.InstrumentCommand.DownloadStart:
                    await DatalogPacketReceived(dataPacket);
                    break;

                default:
                    break;

            }
        }
    }

    private async void ResponseReceivedAsync(object? sender, ResponsePacket responsePacket)
    {
        // Maps each instrument response to the next step. DownloadStop finishes the active
        // datalog, DeleteDatalog continues the delete chain and EraseAllDatalog reports the wipe.
        if (Enum.TryParse<PantherEnums.InstrumentCommand>(responsePacket.Cmd, out var success))
        {
            switch (success)
            {
                case PantherEnums.InstrumentCommand.DownloadStop:
                    await DatalogSentComplete();
  
                    break;

                case PantherEnums.InstrumentCommand.DeleteDatalog:
                    await DatalogDeleted();
                   
                    break;

                case PantherEnums.InstrumentCommand.EraseAllDatalog:
                    AllDatalogsDeleted();
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Call this before dropping the downloader, or the manager's events keep it referenced and it
    /// goes on handling packets.
    /// </summary>
    public void Dispose()
    {
        //Unsubscribe handlers
        _connectionManager.PantherResponseReceivedEvent -= ResponseReceivedAsync;
        _connectionManager.PantherDataReceivedEvent -= DataReceivedAsync;
    }
}
