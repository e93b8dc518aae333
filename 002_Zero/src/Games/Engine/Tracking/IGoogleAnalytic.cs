/*
 * Declares a Google Analytics client: initialised with a tracking id, an Android context and a
 * URL, it sends page views, events, exceptions, social and ecommerce hits, plus custom dimensions
 * and metrics attached to an event request.
 */
namespace Zero.Games.Engine.Tracking {
    using System;
    using Android.Content;

    /// <summary>
    /// Member names are lower case, with @ escaping the keywords add, remove and event, so each
    /// member's ToString gives the bare lower-case name.
    /// </summary>
    public enum EcAction {
        none,
        click,
        detail,
        @add,
        @remove,
        checkout,
        checkout_option,
        purchase,
        refund,
        promo_click,
    }

    public enum EcCommand {
        addImpression,
        addProduct,
        setAction,
        addPromo,
    }

    public enum HitType {
        pageview,
        screenview,
        @event,
        transaction,
        item,
        social,
        exception,
        timing,
    }

    public interface IGoogleAnalytic {
        void Init(string trackingId, Context context, string url);

        void PageView(PageViewReq req);

        void Event(EventReq req);

        void Exception(ExceptionData e);

        void Social(SocialReq req);

        void Purchase(ProductData p, ActionData d, EventReq req);

        void PromotionClick(PromotionData p, EventReq req);

        void PromotionImpressions(PromotionData p, EventReq req);

        void Impressions(ImpressData d, EventReq req);

        void CustomDimension(EventReq req, int dimentionId, string value);

        void CustomMetric(EventReq req, int metricId, int value);

        /// <summary>
        /// A settable callback that receives a GAPayLoad.
        /// </summary>
        Action<GAPayLoad> AddCustom {
            get;
            set;
        }
    }
}
