/*
 * Parses one matrix axis: its uid, decoded name and order, plus one MatrixAxisValueDto per direct
 * Attribute child in document order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Roam.Infrastructure;
using Roam.Utils;

namespace Roam.MobileBpdParsers.DataTransferObjects
{
    public class MatrixAxisDto
    {
        public string UniqueId { get; set; }
        public string Name { get; set; }

        [DoNotMap]
        public IEnumerable<MatrixAxisValueDto> Values { get; set; }
        /// <summary>
        /// The axis order is read from the axis's value attribute, whereas each axis value's order
        /// comes from its order attribute.
        /// </summary>
        public int OrderNo { get; set; }

        public static MatrixAxisDto FromXml(XElement matrixAxisElement)
        {
            var matrixAxisValues = matrixAxisElement.Elements("Attribute");

            // The int conversion throws when value is missing or not an integer, so such an axis
            // fails the whole matrix parse.
            return new MatrixAxisDto
            {
                UniqueId = matrixAxisElement.Attribute("uid")?.Value,
                Name = WebUtility.HtmlDecode(matrixAxisElement.Attribute("name")?.Value ?? string.Empty),
                OrderNo = (int)matrixAxisElement.Attribute("value"),
                Values = matrixAxisValues.Select(MatrixAxisValueDto.FromXml).ToArray()
            };
        }
    }

    public class MatrixAxisValueDto
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public int OrderNo { get; set; }

        /// <summary>
        /// As in the lookup and result parsers, Value comes from name and the decoded Label from
        /// value; the int conversion of order throws when it is missing.
        /// </summary>
        public static MatrixAxisValueDto FromXml(XElement matrixAxisValueElement)
        {
            return new MatrixAxisValueDto
            {
                Value = matrixAxisValueElement.Attribute("name")?.Value,
                Label = WebUtility.HtmlDecode(matrixAxisValueElement.Attribute("value")?.Value ?? string.Empty),
                OrderNo = (int)matrixAxisValueElement.Attribute("order")
            };
        }
    }
}
