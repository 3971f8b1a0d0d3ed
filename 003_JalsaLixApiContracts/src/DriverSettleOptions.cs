/*
 * Carries settle-screen options and a per-day driver summary as plain property bags with no logic
 * of their own. DriverSettleOptions_Api bundles the lists a settle dialog picks from (tenders,
 * gratuities, order states, order and item discounts) with flags around settling.
 * DriverDaySummaryRequest_Api sends one date as a string, and DriverDaySummaryResponse_Api answers
 * with counts, decimal totals and two breakdowns: one line per tender and one per state. Any value
 * the sender leaves unset stays at its default, which is null for lists and strings and false or 0
 * for the rest.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class DriverSettleOptions_Api : BaseApiResponse
    {
        public List<Payment_Api> payments
        {
            get;
            set;
        }

        public List<Gratuity_Api> gratuities
        {
            get;
            set;
        }

        public List<OrderState_Api> order_states
        {
            get;
            set;
        }

        public List<Discount_Api> discounts
        {
            get;
            set;
        }

        /// <summary>
        /// Uses the same Discount_Api as discounts, so only the property an entry sits in tells a
        /// receiver which list it belongs to.
        /// </summary>
        public List<Discount_Api> item_discounts
        {
            get;
            set;
        }

        public bool salesreceipt_print_prompt
        {
            get;
            set;
        }

        public bool display_change_after_settle
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a receiver can tell "not sent" (null) apart from an explicit false; the
        /// plain bool flags around it cannot carry that third state.
        /// </summary>
        public bool? confirm_before_settle
        {
            get;
            set;
        }

        public bool autoallocate_basetip
        {
            get;
            set;
        }

        public bool autoallocate_basetip_prompt
        {
            get;
            set;
        }

        public bool warn_guestcheck_not_printed
        {
            get;
            set;
        }

        /// <summary>
        /// A single Payment_Api rather than a list like payments; null when none is set.
        /// </summary>
        public Payment_Api zapper_tender
        {
            get;
            set;
        }

        public int? after_settle_behaviour
        {
            get;
            set;
        }
    }

    public class DriverDaySummaryRequest_Api
    {
        /// <summary>
        /// Sent as a string, so its format is whatever sender and receiver agree on; nothing here
        /// parses or checks it.
        /// </summary>
        public string Date
        {
            get;
            set;
        }
    }

    public class DriverDaySummaryResponse_Api : BaseApiResponse
    {
        public string date
        {
            get;
            set;
        }

        public int payments_count
        {
            get;
            set;
        }

        public int orders_paid_count
        {
            get;
            set;
        }

        public int voided_count
        {
            get;
            set;
        }

        public int claimed_count
        {
            get;
            set;
        }

        /// <summary>
        /// Decimal keeps money exact in base ten, so 0.10 + 0.20 sums to exactly 0.30 rather than a
        /// binary approximation.
        /// </summary>
        public decimal base_total
        {
            get;
            set;
        }

        public decimal tip_total
        {
            get;
            set;
        }

        public decimal cashback_total
        {
            get;
            set;
        }

        public decimal total
        {
            get;
            set;
        }

        /// <summary>
        /// One DriverDayTender_Api per payment_id, each repeating the base, tip, cashback and total
        /// split that the response also gives as top-level totals.
        /// </summary>
        public List<DriverDayTender_Api> tenders
        {
            get;
            set;
        }

        public List<DriverDayState_Api> states
        {
            get;
            set;
        }
    }

    public class DriverDayTender_Api
    {
        public Guid payment_id
        {
            get;
            set;
        }

        public string payment_name
        {
            get;
            set;
        }

        public int count
        {
            get;
            set;
        }

        public decimal base_brutto
        {
            get;
            set;
        }

        public decimal tip_brutto
        {
            get;
            set;
        }

        public decimal cashback_brutto
        {
            get;
            set;
        }

        public decimal total_brutto
        {
            get;
            set;
        }
    }

    public class DriverDayState_Api
    {
        public int state_value
        {
            get;
            set;
        }

        public string state_name
        {
            get;
            set;
        }

        public int count
        {
            get;
            set;
        }

        public int orders_count
        {
            get;
            set;
        }
    }
}
