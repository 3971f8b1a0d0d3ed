/*
 * Data contracts for an online-ordering API. GetMenu_ApiResponse holds a menu tree of categories
 * and items, plus modifier templates whose steps hold items, which in turn hold priced item acts.
 * PostOrderRequest_Api carries an order with its items, modifiers, payments, customer and delivery
 * details, and GetOrder_ApiResponse reports an order back. The only logic is helper methods: type
 * checks that compare a code string with a constant through the Is extension, date parsers that
 * read a legacy or a UTC text field, and DisplayId methods that pick the first identifier present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using StandardPure;

namespace JalsaLix.ApiContracts
{
public class OnlineOrder
{
	///--------------------------------------------------
	public class GetMenu_ApiResponse
	{
		public string Name { get; set; }
		
		public Guid Id { get; set; }
		
		public IList<MenuCategory_Api> MenuCategories { get; set; }
		/// <summary>
		/// The menu, the modifier templates and the stock each carry their own modified stamp, kept
		/// as an unsigned integer so it can never be negative.
		/// </summary>
		public ulong MenuModifiedUnix { get; set; }
		public IList<ModifTemplate_Api> ModifierTemplates { get; set; }
		public ulong ModifierModifiedUnix { get; set; }
		public ulong StockModifiedUnix { get; set; }
	}
	
	public class MenuCategory_Api
	{
		public Guid Id { get; set; }
		
		public string Name { get; set; }

		/// <summary>
		/// Pages, Rows and Columns give the size of a category's grid; each MenuItem_Api sets its
		/// Page, PosX and PosY within it.
		/// </summary>
		public int Pages { get; set; }
		public int Rows { get; set; }
		public int Columns { get; set; }
		
		/// <summary>
		/// Nullable, so a category can carry no colour at all rather than a default number.
		/// </summary>
		public int? BackColor { get; set; }
		public bool IsVisible { get; set; }
		
		public Guid? ImageId { get; set; }
		public string ImageUrl { get; set; }
		public string ImageUrlSmall { get; set; }

		public IList<MenuItem_Api> Items { get; set; }
	}
	
	public class MenuItem_Api
	{
		public Guid Id { get; set; }
		
		public int Type { get; set; }
		public bool IsModifier { get; set; }

		public int? Plu { get; set; }
		public string OnlineCode { get; set; }
		public string Name { get; set; }
		
		public decimal? PriceEatIn { get; set; }
		/// <summary>
		/// Price has no storage of its own. Reading or writing it goes straight to PriceEatIn, so
		/// setting Price to 5 makes PriceEatIn read 5 too.
		/// </summary>
		public decimal? Price { get => PriceEatIn; set => PriceEatIn = value; }
		
		public decimal? PriceTakeaway { get; set; }
		public decimal? PriceDelivery { get; set; }
		/// <summary>
		/// Qty always has a value, while StockQty is nullable and can be absent.
		/// </summary>
		public decimal Qty { get; set; }
		public decimal? StockQty { get; set; }
		
		public int PosX { get; set; }
		public int PosY { get; set; }
		public int Page { get; set; }
		
		public int? BackColor { get; set; }
		public int? BorderColor { get; set; }
		public int? FontColor { get; set; }
		
		/// <summary>
		/// Nullable Guid, so an item may have no modifier template reference at all.
		/// </summary>
		public Guid? ModifierTemplateId { get; set; }
		public Guid? ImageId { get; set; }
		public string ImageUrl { get; set; }
		public string ImageUrlSmall { get; set; }
	}
	
	public class ModifTemplate_Api
	{
		public Guid Id { get; set; }
		
		public string Name { get; set; }
		
		/// <summary>
		/// Each step is a ModifCategory_Api, and the list keeps the steps in the order they were
		/// given.
		/// </summary>
		public IList<ModifCategory_Api> Steps { get; set; }
	}
	
	public class ModifCategory_Api
	{
		public Guid Id { get; set; }
		
		public string Name { get; set; }
		
		public int Rows { get; set; }
		public int Columns { get; set; }
		/// <summary>
		/// Both limits are plain ints, and nothing in this class checks that MinSelected is not
		/// above MaxSelected.
		/// </summary>
		public int MaxSelected { get; set; }
		public int MinSelected { get; set; }
		
		public Guid? ImageId { get; set; }
		public string ImageUrl { get; set; }
		public string ImageUrlSmall { get; set; }
		
		public IList<ModifItem_Api> Items { get; set; }
	}
	
	public class ModifItem_Api
	{
		public Guid Id { get; set; }
		
		public string Name { get; set; }
		
		public int PosX { get; set; }
		public int PosY { get; set; }
		
		public Guid? ImageId { get; set; }
		public string ImageUrl { get; set; }
		public string ImageUrlSmall { get; set; }
		
		/// <summary>
		/// Each modifier item holds its own list of acts, and each act carries its own PLU, online
		/// code, prices and stock.
		/// </summary>
		public IList<ModifItemAct_Api> ItemActs { get; set; }
	}
	
	public class ModifItemAct_Api
	{
		public Guid Id { get; set; }
		
		public int? Plu { get; set; }
		public string OnlineCode { get; set; }
		public string Name { get; set; }
		
		public decimal? PriceEatIn { get; set; }
		/// <summary>
		/// Same alias as in MenuItem_Api: Price reads and writes PriceEatIn.
		/// </summary>
		public decimal? Price { get => PriceEatIn; set => PriceEatIn = value; }
		
		public decimal? PriceTakeaway { get; set; }
		public decimal? PriceDelivery { get; set; }
		
		public decimal Qty { get; set; }

		public decimal? StockQty { get; set; }

		public bool IsSelected { get; set; }
	}

	///--------------------------------------------------
	public class PostOrderRequest_Api
	{
		/// <summary>
		/// Accepted values of OrderType; the IsOrderType_ helpers compare OrderType against these
		/// constants.
		/// </summary>
		public const string OrderType_eatin = "eat-in";
		public const string OrderType_collect = "collect";
		public const string OrderType_deliver = "deliver";
		public const string OrderType_driveup = "drive-up";
		
		/// <summary>
		/// Plain flags that are only carried in the request; nothing in this class acts on them.
		/// </summary>
		public bool ValidateOnly { get; set; }
		public bool CheckOutOfStock { get; set; }
		/// <summary>
		/// Nullable, so a caller can leave it unset as well as send true or false.
		/// </summary>
		public bool? LoopAutoCreate { get; set; }
		
		public string OrderDate { get; set; } //18.03 legacy - new is OrderDateUTC
		public string OrderDateUTC { get; set; }
		
		public string PromiseDate { get; set; } //18.03 legacy - new is PromiseDateUTC
		public string PromiseDateUTC { get; set; }
 		
 		public string ScheduledDate { get; set; } //18.03 legacy - new is ScheduledDateUTC
		public string ScheduledDateUTC { get; set; }
	
		/// <summary>
		/// Nullable, unlike the Guid Id in GetOrder_ApiResponse, so a request may come without an
		/// external id.
		/// </summary>
		public int? ExternalId { get; set; }
		public string OrderType { get; set; } //eat-in|collect|deliver|drive-up
		public int? GuestsQty { get; set; }
		public int? TableNumber { get; set; }
		
		public decimal? Discount { get; set; }
		public decimal? Tip { get; set; }
		public decimal? ServiceCharge { get; set; }

		public OrderCustomer_Api Customer { get; set; }
		public OrderDeliveryAddress_Api DeliveryAddress { get; set; }
		public OrderDeliveryInformation_Api DeliveryInformation { get; set; }
		
		public string Tag { get; set; } //For "Receipt Illustration"
		
		public IList<OrderItem_Api> Items { get; set; }
		public IList<OrderPayment_Api> Payments { get; set; }
		
		//servers or data entry staff are created as OpenRefs
		public Guid? UserId { get; set; } 

		
		/// <summary>
		/// Each helper passes OrderType and one constant to the Is extension, so all four follow
		/// whatever matching rule Is uses.
		/// </summary>
		public bool IsOrderType_eatin() => OrderType.Is(OrderType_eatin);
		public bool IsOrderType_collect() => OrderType.Is(OrderType_collect);
		public bool IsOrderType_deliver() => OrderType.Is(OrderType_deliver);
		public bool IsOrderType_driveup() => OrderType.Is(OrderType_driveup);

		/// <summary>
		/// Picks the legacy OrderDate when IsNotNOE holds for it, and otherwise OrderDateUTC. It
		/// parses the text exactly as day.month.year hours:minutes:seconds in 24-hour form and
		/// returns null when there is no text or the text does not match. If the legacy field is
		/// set but malformed, OrderDateUTC is never tried, so the result is null even when the UTC
		/// field is valid.
		/// </summary>
		public DateTime? OrderDateUTC_DateTime()
		{
			string date = OrderDate.IsNotNOE() ? OrderDate : OrderDateUTC;
			// A null provider means the current culture is used, and in a custom format ':' stands
			// for that culture's time separator. AssumeLocal gives the parsed value Kind=Local,
			// which is what ToUniversalTime then shifts by the machine's offset.
			if (!date.IsNotNOE() || !DateTime.TryParseExact(date, "dd.MM.yyyy HH:mm:ss", null, DateTimeStyles.AssumeLocal, out var dt))
				return null;
			// Only the legacy local value is converted with ToUniversalTime. The UTC field's
			// wall-clock value is already UTC, so it is only marked with Kind=Utc.
			return OrderDate.IsNotNOE() ? dt.ToUniversalTime() : DateTime.SpecifyKind(dt, DateTimeKind.Utc);
		}
		/// <summary>
		/// Same steps as OrderDateUTC_DateTime, applied to PromiseDate and PromiseDateUTC, with the
		/// legacy field again taking priority.
		/// </summary>
		public DateTime? PromiseDateUTC_DateTime()
		{
			string date = PromiseDate.IsNotNOE() ? PromiseDate : PromiseDateUTC;
			if (!date.IsNotNOE() || !DateTime.TryParseExact(date, "dd.MM.yyyy HH:mm:ss", null, DateTimeStyles.AssumeLocal, out var dt))
				return null;
			return PromiseDate.IsNotNOE() ? dt.ToUniversalTime() : DateTime.SpecifyKind(dt, DateTimeKind.Utc);
		}
		/// <summary>
		/// Same steps again for ScheduledDate and ScheduledDateUTC; a value without seconds, for
		/// instance, fails the exact parse and gives null.
		/// </summary>
		public DateTime? ScheduledDateUTC_DateTime()
		{
			string date = ScheduledDate.IsNotNOE() ? ScheduledDate : ScheduledDateUTC;
			if (!date.IsNotNOE() || !DateTime.TryParseExact(date, "dd.MM.yyyy HH:mm:ss", null, DateTimeStyles.AssumeLocal, out var dt))
				return null;
			return ScheduledDate.IsNotNOE() ? dt.ToUniversalTime() : DateTime.SpecifyKind(dt, DateTimeKind.Utc);
		}
	}
	
	public class OrderItem_Api
	{
		//ItemPlu OR ItemOnlineCode must be specified for each
		public Guid? MenuItemId { get; set; }
		public int? ItemPlu { get; set; }
		public string ItemOnlineCode { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// Int, so a fractional quantity cannot be sent; zero and negative values are handled
		/// through QtyNotZero.
		/// </summary>
		public int Qty { get; set; } //e.g. customer wants 2 burgers
		
		//If not 0 or negative, will use POS menu prices (and map these to Discounts).
		//If negative, then both price and qty are 1 and then, this will force a discount for negation of the item
		//eg. customer gets something free...though normally easier to just do this via a mapped Disc
		public decimal? Price { get; set; }
		
		public string Tag { get; set; } //For "Receipt Illustration"
		
		//optional
		public IList<OrderModifItem_Api> Modifiers { get; set; }
		
		
		/// <summary>
		/// Delegates to the Return1When0orNegative extension on Qty.
		/// </summary>
		public int QtyNotZero() => Qty.Return1When0orNegative();
		/// <summary>
		/// Names the first identifier present, in order MenuItemId, ItemPlu, ItemOnlineCode. With
		/// ItemPlu 42 and ItemOnlineCode "ABC" both set, the result is "ItemPlu=42". When none is
		/// set it gives "UNKNOWN".
		/// </summary>
		public string DisplayId() => MenuItemId.HasValue ? $"MenuItemId={MenuItemId}"
				: ItemPlu.HasValue ? $"ItemPlu={ItemPlu}"
				: ItemOnlineCode.IsNotNOE() ? $"ItemOnlineCode={ItemOnlineCode}"
				: "UNKNOWN";
	}
	
	public class OrderModifItem_Api
	{
		//ItemPlu OR ItemOnlineCode must be specified for each
		public Guid? ModifItemId { get; set; }
		public Guid? MenuItemId { get; set; }
		public int? ItemPlu { get; set; }
		public string ItemOnlineCode { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// Nullable here, unlike the int Qty on OrderItem_Api, so a modifier may come with no
		/// quantity.
		/// </summary>
		public int? Qty { get; set; }
		public decimal? Price { get; set; }
		public string Tag { get; set; } //For "Receipt Illustration"
		
		/// <summary>
		/// Same cascade as OrderItem_Api.DisplayId, but ModifItemId is checked before MenuItemId.
		/// </summary>
		public string DisplayId() => ModifItemId.HasValue ? $"ModifItemId={ModifItemId}"
				: MenuItemId.HasValue ? $"MenuItemId={MenuItemId}"
				: ItemPlu.HasValue ? $"ItemPlu={ItemPlu}"
				: ItemOnlineCode.IsNotNOE() ? $"ItemOnlineCode={ItemOnlineCode}"
				: "UNKNOWN";
	}
	
	public class OrderPayment_Api
	{
		/// <summary>
		/// Accepted values of Type; the IsType_ helpers compare Type against these with the Is
		/// extension.
		/// </summary>
		public const string PaymentType_cash = "cash";
		public const string PaymentType_creditcard = "creditcard";
		public const string PaymentType_online = "online";
		public const string PaymentType_loyalty = "loyalty";
		public const string PaymentType_promocode = "promocode";
		
		public string Type { get; set; } //e.g. "cash"
		/// <summary>
		/// Always present, unlike the other amounts on the request, which are nullable.
		/// </summary>
		public decimal Amount { get; set; }
		public string Description { get; set; } //e.g. "cash"
		public int? ExternalId { get; set; }
		public string ExternalCode { get; set; }
		
		public bool IsType_cash() => Type.Is(PaymentType_cash);
		public bool IsType_creditcard() => Type.Is(PaymentType_creditcard);
		public bool IsType_online() => Type.Is(PaymentType_online);
		public bool IsType_loyalty() => Type.Is(PaymentType_loyalty);
		public bool IsType_promocode() => Type.Is(PaymentType_promocode);
	}
	
	public class OrderCustomer_Api
	{
		public int? ExternalId { get; set; }
		public string Name { get; set; }
		public string Phone { get; set; }
	}
	
	public class OrderDeliveryAddress_Api
	{
		public string AddressLine1 { get; set; }
		public string AddressLine2 { get; set; }
		public string AddressLine3 { get; set; }
		public string City { get; set; }
		public string PostCode { get; set; }
		/// <summary>
		/// Coordinates are nullable decimals, so an address may carry no position at all.
		/// </summary>
		public decimal? Latitude { get; set; }
		public decimal? Longitude { get; set; }
	}
	
	public class OrderDeliveryInformation_Api
	{
		public string Area { get; set; }
		public string SubArea { get; set; }
		public string Instructions { get; set; }
	}

	///--------------------------------------------------
	public class PostOrder_ApiResponse : BaseApiResponse
	{
		/// <summary>
		/// Every member has an explicit number, so adding or reordering members leaves the existing
		/// values unchanged. The numbers fall into groups: general failures below 100, item and
		/// modifier lookups at 100, stock at 120, and an existing order at 500.
		/// </summary>
		public enum PostOrderErrorCode
		{
			UNKNOWN = 0,
			
			POS_FAILURE = 10,
			
			//e.g. null item, null order...but should be caught at API layer basically
			INVALID_REQUEST = 20,
			
			//Note - This was previously used for other errors involving problems with bad/"invalid qty" and  prices as well.
			//Now those errors are being logged to ExWarning (at the API level / before things get to POS level).
			ITEM_NOT_FOUND = 100,
			
			//Placeholders
			MODIFIER_NOT_FOUND = 101,
			
			//Placeholders
			ITEM_OUT_OF_STOCK = 120,
			/// <summary>
			/// The modifier case sits one after its item counterpart, matching the 100 and 101 pair
			/// above.
			/// </summary>
			MODIFIER_OUT_OF_STOCK = 121,
			
			ORDER_EXISTS = 500,
		}
		
		/// <summary>
		/// The order is returned in the same shape as a single GetOrder_ApiResponse.
		/// </summary>
		public GetOrder_ApiResponse Order { get; set; }
	}
	
	///--------------------------------------------------
	public class GetOrders_ApiResponse
	{
		public IList<GetOrder_ApiResponse> Orders { get; set; }
	}
	
	//NOTE intentionally doesn't inherit BaseApiResponse since we don't want premature error handling.
	public class GetOrder_ApiResponse
	{
		/// <summary>
		/// Each numeric code (Type, Status, AckStatus) comes paired with a display string, so a
		/// client can show a label without mapping the number itself.
		/// </summary>
		public Guid Id { get; set; }
		
		public int? ExternalId { get; set; }
		public string ReceiptNumber { get; set; }
		
		public decimal TotalDue { get; set; }
		public int Type { get; set; }
		public string TypeDisplay { get; set; }
		
		public int Status { get; set; }
		public string StatusDisplay { get; set; }
		/// <summary>
		/// Nullable, unlike Status, so an order may be reported with no acknowledgement status.
		/// </summary>
		public int? AckStatus { get; set; }
		public string AckStatusDisplay { get; set; }
		
		public string ClockinUserName { get; set; }
		public int GuestsQty { get; set; }
		
		public string LoopOrderId { get; set; }
		public string LoopOrderStatus { get; set; }
	}
	
	///--------------------------------------------------
	public class GetOrdersByX_ApiRequest
	{
		/// <summary>
		/// A batch lookup made of one GetOrderByX_ApiRequest per order.
		/// </summary>
		public IList<GetOrderByX_ApiRequest> Orders { get; set; }
	}
	
	public class GetOrderByX_ApiRequest
	{
		/// <summary>
		/// Both keys are nullable, and this class sets no rule on which one must be filled.
		/// </summary>
		public Guid? Id { get; set; }
		public int? ExternalId { get; set; }
	}
}
//end class
}
//end namespace
