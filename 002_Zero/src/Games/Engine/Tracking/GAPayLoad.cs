/*
 * Collects measurement parameters as key/value pairs and turns them into a form-encoded body.
 * Callers start from New, chain Add calls that each return the same instance, and finish with
 * ToString. The first value added for a key is kept; later ones are only logged. Product and
 * impression lists expand into numbered keys counting from 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Zero.Games.Engine.Tracking
{
    public class GAPayLoad
    {
        private IDictionary<string, string> _data = new Dictionary<string, string>();

        private GAPayLoad()
        {
        }

        #region Properties

        public IDictionary<string, string> Data { get { return _data; } }

        #endregion

        public GAPayLoad Add(string key, string value)
        {
            // Keeping the first value lets a field a hit set itself stand over a shared field that
            // Request adds later under the same key.
            if(_data.ContainsKey(key))
            {
                Debug.WriteLine("GoogleAnalytics duplicate key {0}", key);
            }
            else
                _data.Add(key, value);
            return this;
        }

        public GAPayLoad Dimention(int dimentionId, string value)
        {
            return Add("cd" + dimentionId, value);
        }

        public GAPayLoad Metric(int metricId, int value)
        {
            return Add("cm" + metricId, value.ToString());
        }

        /// <summary>
        /// Price goes through FormatMoney so the decimal point does not depend on the culture.
        /// </summary>
        private void Add(int i, ProductData product)
        {
            AddProductField(i, "id", product.id, "pr");
            AddProductField(i, "nm", product.name, "pr");
            AddProductField(i, "ca", product.category, "pr");
            AddProductField(i, "br", product.brand, "pr");
            AddProductField(i, "va", product.variant, "pr");
            AddProductField(i, "pr", FormatMoney(product.price), "pr");
            AddProductField(i, "qt", product.quantity.ToString(), "pr");
        }

        private void Add(int i, ImpressData product)
        {
            AddProductField(i, "id", product.id, "il1pi");
            AddProductField(i, "nm", product.name, "il1pi");
            AddProductField(i, "ca", product.category, "il1pi");
            AddProductField(i, "br", product.brand, "il1pi");
            AddProductField(i, "va", product.variant, "il1pi");
            AddProductField(i, "ps", product.position.ToString(), "il1pi");
        }

        /// <summary>
        /// Builds keys such as pr2nm for the second product's name, or il1pi1ps for the first
        /// impression's position.
        /// </summary>
        private void AddProductField(int i, string key, string value, string prefix = "pr")
        {
            Add(prefix + i + key, value);
        }

        /// <summary>
        /// Numbering follows the enumeration order of the sequence; an empty sequence adds nothing.
        /// </summary>
        internal GAPayLoad Add(IEnumerable<ImpressData> products)
        {
            var i = 1;
            foreach(var product in products)
            {
                Add(i++, product);
            }
            return this;
        }

        internal GAPayLoad Add(IEnumerable<ProductData> products)
        {
            var i = 1;
            foreach(var product in products)
            {
                Add(i++, product);
            }
            return this;
        }

        public static GAPayLoad New()
        {
            return new GAPayLoad();
        }

        /// <summary>
        /// Only values are escaped; keys go in as they are. Each pair ends in '&amp;' and the last
        /// one is trimmed, so an empty payload gives an empty string.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            foreach(var data in _data)
            {
                builder.AppendFormat("{0}={1}&", data.Key, Escape(data.Value));
            }
            return builder.ToString().TrimEnd('&');
        }

        private string Escape(string t)
        {
            // A null or empty value is sent as an empty value, as in "dr=".
            if(String.IsNullOrEmpty(t))
                return string.Empty;

            return Uri.EscapeDataString(t);
        }

        internal static string FormatMoney(double revenue)
        {
            // Two decimals at most, with no trailing zeros: 12.5 gives "12.5", 3.456 gives "3.46",
            // whatever the current culture.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##}", revenue);
        }
    }
}
