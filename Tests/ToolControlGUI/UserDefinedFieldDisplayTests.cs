using System.Linq;
using ToolControlGUI.UserDefinedFields;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.ToolControlGUI
{
    /// <summary>
    /// The user-defined fields of a record as an editor shows them: each field's box writes into the
    /// record's value array, which is what the save sends.
    /// </summary>
    public class UserDefinedFieldDisplayTests
    {
        [Fact]
        public void ClearingANumberOrDecimalBoxUnsetsTheStoredValue()
        {
            var container = new UdfDisplayContainer(new[]
            {
                new WcfUserDefinedField { ID = 1, DataType = UserDefinedFieldDataTypes.Integer, NameText = new WcfCustomText(9001, "Count") },
                new WcfUserDefinedField { ID = 2, DataType = UserDefinedFieldDataTypes.Decimal, NameText = new WcfCustomText(9002, "Weight") },
            });
            var values = new object[] { 5, 2.5m };
            container.Refresh(values);
            var count = (UserDefinedFieldDisplayNumeric<int?>)container.UserDefinedFields[0];
            var weight = (UserDefinedFieldDisplayNumeric<decimal?>)container.UserDefinedFields[1];

            count.FieldValueString = "7";
            weight.FieldValueString = "x";
            Assert.Equal(new object[] { 7, 2.5m }, values);
            Assert.NotNull(weight[nameof(weight.FieldValueString)]);

            count.FieldValueString = "";
            weight.FieldValueString = "";
            Assert.Equal(new object[] { null, null }, values);
            Assert.Null(count.FieldValue);
            Assert.Null(count[nameof(count.FieldValueString)]);
            Assert.Null(weight[nameof(weight.FieldValueString)]);
        }
    }
}
