/*
 * Declares field-type codes numbered from 2 and a struct pairing a form element name with a
 * database field name.
 */
namespace AutoStoredProcCreator
{
    public enum Field_Types { Nvarchar50 = 2, Nvarchar250Array, Nvarchar500Array, Nvarchar2500Array,
        Bit_Array, NTextArray, Hidden_IDArray, DateTimeArray, IntArray, IntArray2 };
    public struct Form_Element_DB_Pair
    {
        public string Form_Element_Name;
        public string DB_Field_Name;
    }
}
