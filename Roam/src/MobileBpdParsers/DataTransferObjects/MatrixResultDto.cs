/*
 * Parses one matrix result cell into its value, its decoded label, and the raw text of its row and
 * col attributes.
 */
using System.Net;
using System.Xml.Linq;

namespace Roam.MobileBpdParsers.DataTransferObjects
{
    public class MatrixResultDto
    {
        public string Value { get; set; }
        public string Label { get; set; }
        public string ColumnValue { get; set; }
        public string RowValue { get; set; }

        public static MatrixResultDto FromXml(XElement matrixResultElement)
        {
            return new MatrixResultDto
            {
                Value = matrixResultElement.Attribute("name")?.Value,
                Label = WebUtility.HtmlDecode(matrixResultElement.Attribute("value")?.Value ?? string.Empty),
                ColumnValue = matrixResultElement.Attribute("col")?.Value,
                RowValue = matrixResultElement.Attribute("row")?.Value
            };
        }
    }
}
