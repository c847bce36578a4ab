using System.Collections.Generic;

namespace AlnoVio.Helpers.Responses.Models
{
    /// <summary>
    /// Bill categories plus a success flag.
    /// </summary>
    public class SuccessCategoryData
    {
        public List<CategoryDatum> categoryData { get; set; }

        public bool success { get; set; }

        public class CategoryDatum
        {
            public int id { get; set; }
            public string category { get; set; }
            /// <summary>
            /// isOther is a bool, but type is numeric.
            /// </summary>
            public bool isOther { get; set; }
            public int type { get; set; }
            public string logo { get; set; }
        }
    }
}
