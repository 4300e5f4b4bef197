/*
 * Defines the SQLite-stored pieces of a matrix. A matrix has axes linked through MatrixId, each
 * axis has values linked through MatrixAxisId, and result rows carry a label for a pair of row and
 * column values. Each FromDto factory sets the parent key or name it is given and then copies the
 * remaining values from the DTO with the Map helper.
 */
using Roam.MobileBpdParsers.DataTransferObjects;
using Roam.Utils;
using SQLite;
namespace Roam.Data.Model
{
    public class AlvovexMatrix
    {
        [PrimaryKey]
        public string UniqueId { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Name is set from the argument before Map copies the DTO's values onto the new matrix.
        /// </summary>
        public static AlvovexMatrix FromDto(MatrixDto matrixDto, string name)
        {
            var form = new AlvovexMatrix
            {
                Name = name
            };
            matrixDto.Map(form);

            return form;
        }
    }

    public class AlvovexMatrixAxis
    {
        [PrimaryKey]
        public string UniqueId { get; set; }
        public string Name { get; set; }

        [Indexed]
        public string MatrixId { get; set; }

        public int OrderNo { get; set; }

        /// <summary>
        /// MatrixId links the axis to its matrix. The other values come from the DTO.
        /// </summary>
        public static AlvovexMatrixAxis FromDto(MatrixAxisDto matrixAxisDto, string matrixId)
        {
            var form = new AlvovexMatrixAxis
            {
                MatrixId = matrixId
            };
            matrixAxisDto.Map(form);

            return form;
        }
    }

    public class AlvovexMatrixResult
    {
        /// <summary>
        /// -row-column key for record value lookup.
        /// </summary>
        [PrimaryKey]
        public string Value { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// Both sides of the pair are indexed, so results can be filtered by column value or by row
        /// value.
        /// </summary>
        [Indexed]
        public string ColumnValue { get; set; }

        [Indexed]
        public string RowValue { get; set; }

        public static AlvovexMatrixResult FromDto(MatrixResultDto matrixResultDto)
        {
            return matrixResultDto.Map<MatrixResultDto, AlvovexMatrixResult>();
        }
    }

    public class AlvovexMatrixValue
    {
        [PrimaryKey]
        public string Value { get; set; }

        public string Label { get; set; }

        [Indexed]
        public string MatrixAxisId { get; set; }

        public int OrderNo { get; set; }

        /// <summary>
        /// MatrixAxisId links the value to its axis. OrderNo and the remaining values come from the
        /// DTO.
        /// </summary>
        public static AlvovexMatrixValue FromDto(MatrixAxisValueDto matrixAxisValueDto, string matrixAxisId)
        {
            var form = new AlvovexMatrixValue
            {
                MatrixAxisId = matrixAxisId
            };
            matrixAxisValueDto.Map(form);

            return form;
        }
    }
}
