/*
 * Holds the state of the restaurant POS page, served at /pos/restaurant, as fields of a Blazor
 * component that also implements IDisposable.
 */
using System.Text.Json;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Pos
{
    [Route("/pos/restaurant")]
    public partial class PosRestaurant : ComponentBase, IDisposable
    {
        private int _tableCount;
        private int _tabCount;
        private PosGroupMode _groupBy;
        private string _groupKey;
        private PosMenuResponse_Api _navBottom;
        private PosMenuResponse_Api _navRight;
        private PosFnDispatcher _fn;
        private bool _busy;
        private bool _navLoaded;
        private string _error;
        private Timer _timer;
        private Guid? _floorId;
        private FloorLayout_Api _floor;
        private int _floorTableCount;
        private int _floorTakenCount;
        private PosIdleWatch _idleWatch;
        private bool _noTimeoutThisVisit;
        private OrderCustomer_Api _startupCustomer;
        private Guid? _startupAddressId;

        /// <summary>
        /// Internal rather than private, so other types in the same assembly can read this text.
        /// </summary>
        internal const string NoPermissionText = "You have no permission to perform this action";

        private bool? _moveIsTable;              // null = no Move open; false = floor list; true = table list
        private Guid _moveSourceId;
        private List<Guid> _moveLegIds;
        private const string ReorderUnknownText = "No answer from the POS — tap RE-ORDER again: it won't be re-ordered twice.";
        private bool _disposed;
        private int _totalOrders;
        private const int ReleaseTickAgeSec = 5;
        /// <summary>
        /// Internal, like NoPermissionText, so other types in the assembly can read it.
        /// </summary>
        internal const int StaleAfter = 2;
        private int _streak;                      // consecutive failed ticks
        private bool _stale;
        private int? _failStatus;                 // HTTP status of the failure (null = no answer)
        private DateTime? _lastGoodLocal;
        private string _stateKey;
        /// <summary>
        /// This is a CSS length: the dynamic viewport height less the --till-strip-h custom
        /// property and a further 128 pixels.
        /// </summary>
        private const string FamiliarFloorHeight = "calc(100dvh - var(--till-strip-h) - 128px)";
        private bool _floorShowOrderNr;
        private bool _floorShowCustomerName;
        /// <summary>
        /// Both start as null, because nullable fields default to no value.
        /// </summary>
        private int? _tileW, _tileH;
        private string _currencySymbol;
        private bool _floorMax;
        private bool _floorMaxFocusPending;
        /// <summary>
        /// Blazor fills an ElementReference only after its element has rendered, so it holds no
        /// element during the first render.
        /// </summary>
        private ElementReference _floorMaxRef;
        private bool _newOrderStarted;
        private ElementReference _tilesEl;
        private string _tileFitFor;
        /// <summary>
        /// IJSObjectReference is IAsyncDisposable, and each object it refers to stays held in the
        /// browser until the reference is disposed.
        /// </summary>
        private IJSObjectReference _tileFitModule, _tileFit;
        private int? _mergeMode;
        private int? _mergeMasterNr;
        private bool _mergeBusy;
    }
}
