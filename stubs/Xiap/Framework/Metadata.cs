// Stand-in for the platform's field metadata: the data type of a field.
namespace Xiap.Framework.Metadata
{
    public enum DataTypeEnum
    {
        String,
        Decimal,
        DateTime,
        Bool,
        ClassificationReference,
        BigReference
    }

    public class FieldTypeInfo
    {
        public DataTypeEnum DataType { get; set; }
    }

    public class Field
    {
        public FieldTypeInfo TypeInfo { get; set; }
    }
}
