/*
 * Pairs an arbitrary value with the text a list shows for it. Controls that display items through
 * ToString see the text, while code reads the value back through Value.
 */
namespace VALNOTRA.Autobid.Common
{
    /// <summary>
    /// 表示条目的数据
    /// </summary>
    public class CustomBarItemModel
    {
        /// <summary>
        /// 值
        /// </summary>
        private object _value = null;

        /// <summary>
        /// 值
        /// </summary>
        public object Value { get { return _value; } }

        /// <summary>
        /// 显示的文本
        /// </summary>
        private string _displayText = null;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="displayText">显示的文本</param>
        public CustomBarItemModel(object value, string displayText)
        {
            _value = value;
            _displayText = displayText;
        }

        /// <summary>
        /// 取字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null or empty display text falls back to object.ToString, which returns the full
            // type name of this class.
            if (string.IsNullOrEmpty(_displayText))
            {
                return base.ToString();
            }

            return _displayText;
        }
    }
}
