/*
 * Plain data holders with public fields. The tracking code copies some of these fields into hit
 * parameters, and a string field left null is sent as an empty value.
 */
namespace Zero.Games.Engine.Tracking
{
    public sealed class CustomMetricData
    {
        public int id;
        public string dimension;
        public float metric;
    }

    public sealed class ExceptionData
    {
        public string exDescription;
        public bool exFatal;
    }

    /// <summary>
    /// id, name, category, brand, variant and position become il1pi1 fields; list is sent
    /// separately as il1nm.
    /// </summary>
    public sealed class ImpressData
    {
        public string id;
        public string name;
        public string list;
        public string brand;
        public string category;
        public string variant;
        public int position;
        public float price;
    }

    /// <summary>
    /// id, name, category, brand, variant, price (through FormatMoney) and quantity become numbered
    /// pr fields.
    /// </summary>
    public sealed class ProductData
    {
        public string id;
        public string name;
        public string brand;
        public string category;
        public string variant;
        public float price;
        public int quantity;
        public string coupon;
        public string position;
    }

    public sealed class PromotionData
    {
        public string id;
        public string name;
        public string creative;
        public string position;
    }

    /// <summary>
    /// revenue, tax and shipping go through FormatMoney, so 12.5 is sent as 12.5. id, affiliation
    /// and coupon become ti, ta and tcc.
    /// </summary>
    public sealed class ActionData
    {
        public string id;
        public string affiliation;
        public float revenue;
        public float tax;
        public float shipping;
        public string coupon;
        public string list;
        public int step;
        public string option;
    }

    public sealed class SocialReq
    {
        public string socialNetwork;
        public string socialAction;
        public string socialTarget;
        public string page;
    }

    public sealed class PageViewReq
    {
        public string page;
        public string title;
    }

    /// <summary>
    /// eventValue is sent as its decimal string in ev; it is sent even when it is 0.
    /// </summary>
    public sealed class EventReq
    {
        public string eventCategory;
        public string eventAction;
        public string eventLabel;
        public int eventValue;
    }
}
