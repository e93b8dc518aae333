using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zero.Data{
    /// <summary>
    /// 表示sql 过滤语句
    /// </summary>
    public class WherePart{
        /// <summary>
        /// 获取或设置sql语句
        /// </summary>
        public string Sql{ get; set; }
        /// <summary>
        /// 获取或设置sql参数
        /// </summary>
        public Dictionary<string, object> Parameters{ get; set; } = new Dictionary<string, object>();
        /// <summary>
        /// 将参数表转换为数组
        /// </summary>
        public object[] ToParameters(){
            // Values follow dictionary order, which callers rely on matching the @n placeholder
            // numbers.
            return Parameters?.Select(c => c.Value).ToArray();
        }
        /// <summary>
        /// 创建 <see cref="WherePart"/>
        /// </summary>
        public static WherePart IsSql(string sql) => new WherePart{ Parameters = new Dictionary<string, object>(), Sql = sql };
        /// <summary>
        /// 创建 <see cref="WherePart"/>
        /// </summary>
        public static WherePart IsParameter(int count, object value) =>
            new WherePart{
                Parameters ={
                    {
                        count.ToString(), value
                    }
                },
                Sql = $"@{count}"
            };
        /// <summary>
        /// 创建 <see cref="WherePart"/>
        /// </summary>
        public static WherePart IsCollection(ref int countStart, IEnumerable values){
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder("(");
            foreach (var item in values){
                parameters.Add(countStart.ToString(), item);
                sb.Append($"@{countStart},");
                countStart++;
            }
            // An empty collection becomes "(null)" so an IN clause stays valid and matches
            // nothing.
            if(sb.Length == 1){
                sb.Append("null,");
            }
            // Replaces the trailing comma with the closing parenthesis.
            sb[sb.Length-1] = ')';
            return new WherePart{Parameters = parameters,Sql = sb.ToString()};
        }
        /// <summary>
        /// 创建 <see cref="WherePart"/>
        /// </summary>
        public static WherePart Concat(string @operator, WherePart operand)
            => new WherePart{ Parameters = operand.Parameters, Sql = "(" + @operator + " " + operand.Sql + ")" };
        /// <summary>
        /// 创建 <see cref="WherePart"/>
        /// </summary>
        public static WherePart Concat(WherePart left, string @operator, WherePart right){
            // A single null right-hand parameter becomes IS NULL for "=" and IS NOT NULL for any
            // other operator, dropping the right-hand parameter; the left operand's are kept.
            if (right.Parameters?.Count == 1){
                var kvp = right.Parameters.First();
                if (kvp.Value == null){
                    var re = @operator == "=" ? "IS NULL" : "IS NOT NULL";
                    return new WherePart{ Parameters = left.Parameters, Sql = "(" + left.Sql + " " + re + ")" };
                }
            }

            // Union keeps distinct key-value pairs; two parameters sharing a key with different
            // values make ToDictionary throw.
            return new WherePart{
                Parameters = left.Parameters.Union(right.Parameters).ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                Sql = "(" + left.Sql + " " + @operator + " " + right.Sql + ")"
            };
        }
    }
}
