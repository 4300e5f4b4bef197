/*
 * Parses a matrix object into its axes and result cells; a null element yields a null matrix,
 * which FormFieldDto passes through.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Roam.Infrastructure;

namespace Roam.MobileBpdParsers.DataTransferObjects
{
    public class MatrixDto
    {
        public string UniqueId { get; set; }

        [DoNotMap]
        public IEnumerable<MatrixAxisDto> Axis { get; set; }

        [DoNotMap]
        public IEnumerable<MatrixResultDto> Results { get; set; }

        public static MatrixDto FromXml(XElement matrixElement)
        {
            if (matrixElement == null)
            {
                return null;
            }

            // Every direct matrixAxis child becomes an axis, kept in document order.
            var matrixAxis = matrixElement.Elements("Object")
                .Where(e => e.Attribute("type")?.Value == "matrixAxis");

            // Only the first matrixResult child is read. Without one, Results is an empty array
            // rather than null.
            var matrixResult = matrixElement.Elements("Object")
                .FirstOrDefault(e => e.Attribute("type")?.Value == "matrixResult")
                ?.Elements("Attribute")
                ?? Enumerable.Empty<XElement>();

            return new MatrixDto
            {
                UniqueId = matrixElement.Attribute("uid")?.Value,
                Axis = matrixAxis.Select(MatrixAxisDto.FromXml).ToArray(),
                Results = matrixResult.Select(MatrixResultDto.FromXml).ToArray()
            };
        }
    }
}
