// Stand-in for the B83 expression parser (stubs/B83): hands the evaluation on to NCalc (NuGet package NCalcSync).
using System;
using System.Globalization;

namespace B83.ExpressionParser
{
    public partial class ExpressionParser
    {
        /// <summary>
        /// The value of an arithmetic expression, e.g. "2*(1.5+3)" or "2^3" (^ is the power, as in
        /// B83's parser), read in the invariant culture. Throws when it can't be parsed or evaluated
        /// or gives no number.
        /// </summary>
        public double Evaluate(string expression)
        {
            object result = new NCalc.Expression(expression?.Replace("^", "**"), CultureInfo.InvariantCulture).Evaluate();
            TypeCode type = Convert.GetTypeCode(result);
            if (type < TypeCode.SByte || type > TypeCode.Decimal)
            {
                throw new FormatException($"\"{expression}\" is not a number expression.");
            }
            return Convert.ToDouble(result, CultureInfo.InvariantCulture);
        }
    }
}
