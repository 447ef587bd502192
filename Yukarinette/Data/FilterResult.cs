/*
 * A mutable result passed through filters. It starts as NORMAL with the trimmed input text and no
 * Info, and filters then change Type, FilterText and Info in place.
 */
namespace Yukarinette.Data {
    public class FilterResult {
        public enum FilterResultType {
            NORMAL,
            NOTHING,
            MOVIE,
        }
        public FilterResultType Type;
        public string FilterText;
        public FilterUserData Info;

        public FilterResult(string text) {
            Type = FilterResultType.NORMAL;
            FilterText = text.Trim();
            Info = null;
        }
    }
}
