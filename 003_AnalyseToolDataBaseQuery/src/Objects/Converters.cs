namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// String and enum converters for values read from the MES database.
/// </summary>
public static class Converters
{
    /// <summary>
    /// Converts a string representation of the unit state to an instance of the UnitResult enum.
    /// The conversion is case insensitive.
    /// </summary>
    /// <param name="unitState">The string representation of the unit state.</param>
    /// <returns>The corresponding instance of the UnitResult enum.</returns>
    public static UnitResult StringToUnitResult(string unitState)
    {
        // Accepts full words and one-letter codes. Any unmatched or empty text maps to None; a
        // null argument throws.
        return unitState.ToUpper() switch
        {
            "PASS" => UnitResult.Pass,
            "P" => UnitResult.Pass,
            "FAIL" => UnitResult.Fail,
            "F" => UnitResult.Fail,
            "SCRAP" => UnitResult.Scrap,
            "S" => UnitResult.Scrap,
            "CHACKIN" => UnitResult.CheckIn,
            "C" => UnitResult.CheckIn,
            _ => UnitResult.None
        };
    }

    /// <summary>
    /// Converts an enum value of type UnitResult to its corresponding string representation.
    /// </summary>
    /// <param name="unitState">The enum value to be converted to a string.</param>
    /// <returns>The string representation of the provided UnitResult enum value.</returns>
    public static string UnitStateToString(UnitResult unitState)
    {
        // None and any undefined enum value both give an empty string, which StringToUnitResult
        // turns back into None.
        return unitState switch
        {
            UnitResult.None => "",
            UnitResult.Pass => "PASS",
            UnitResult.Fail => "FAIL",
            UnitResult.Scrap => "SCRAP",
            UnitResult.CheckIn => "CHACKIN",
            _ => ""
        };
    }

    /// <summary>
    /// Converts the resource state array (as four separate strings) to a UnitResult enum.
    /// </summary>
    /// <param name="res1">The first resource state as a string.</param>
    /// <param name="res2">The second resource state as a string.</param>
    /// <param name="res3">The third resource state as a string.</param>
    /// <param name="res4">The fourth resource state as a string.</param>
    /// <returns>The corresponding UnitResult.</returns>
    public static UnitResult ResArrayToUnitState(string res1, string res2, string res3, string res4)
    {
        // First non-"0" wins, in the order CheckIn, Fail, Pass, Scrap. For example
        // ("0","2","1","0") gives Fail. Text such as "00" or "" counts as non-zero.
        if (res1 != "0") return UnitResult.CheckIn;
        if (res2 != "0") return UnitResult.Fail;
        if (res3 != "0") return UnitResult.Pass;
        if (res4 != "0") return UnitResult.Scrap;

        return UnitResult.None;
    }

    /// <summary>
    /// Converts the resource state array (as four separate integers) to a UnitResult enum.
    /// </summary>
    /// <param name="res1">The first resource state as an integer.</param>
    /// <param name="res2">The second resource state as an integer.</param>
    /// <param name="res3">The third resource state as an integer.</param>
    /// <param name="res4">The fourth resource state as an integer.</param>
    /// <returns>The corresponding UnitResult.</returns>
    public static UnitResult ResArrayToUnitState(int res1, int res2, int res3, int res4)
    {
        // Goes through the string overload, so any non-zero int, including a negative one, counts
        // as set.
        return ResArrayToUnitState(res1.ToString(), res2.ToString(), res3.ToString(), res4.ToString());
    }

    /// <summary>
    /// Converts a string representation of a build type to its corresponding BuildType enum.
    /// </summary>
    /// <param name="buildType">The string representation of the build type.</param>
    /// <returns>The corresponding BuildType enum.</returns>
    public static BuildType StringToBuildType(this string buildType)
    {
        return buildType.ToUpper() switch
        {
            "PART" => BuildType.Part,
            "SEMI" => BuildType.Semi,
            _ => BuildType.None
        };
    }

    /// <summary>
    /// Converts a string representation of a flow type to its corresponding OrderStepFlowType enum.
    /// </summary>
    /// <param name="flowType">The string representation of the flow type.</param>
    /// <returns>The corresponding OrderStepFlowType enum.</returns>
    public static OrderStepFlowType StringToFlowType(string flowType)
    {
        return flowType.ToUpper() switch
        {
            "YIELD" => OrderStepFlowType.Yield,
            "FAIL" => OrderStepFlowType.Fail,
            "YIELDANDFAIL" => OrderStepFlowType.YieldAndFail,
            _ => OrderStepFlowType.None
        };
    }

    /// <summary>
    /// Converts a unit status text to a UnitResult, as StringToUnitResult does.
    /// </summary>
    public static UnitResult ResToUnitStatus(string status) => StringToUnitResult(status);

    /// <summary>
    /// A BITRAG state is set when the text is neither blank nor "0".
    /// </summary>
    public static bool ResToBitragState(string bitrag) => !string.IsNullOrWhiteSpace(bitrag) && bitrag != "0";

    /// <summary>
    /// Unit id type from the BITRAG and SERIALIZED states: the first one set names it, else empty.
    /// </summary>
    public static string ResArrayToUnitIdType(string bitrag, string serialized) =>
        ResToBitragState(bitrag) ? "BITRAG" : ResToBitragState(serialized) ? "SERIALIZED" : string.Empty;

    /// <summary>
    /// Converts a double value to a float value.
    /// </summary>
    public static float ToSingle(double value)
    {
        // Narrowing cast: precision is lost, and values outside the float range become infinity.
        return (float)value;
    }

    /// <summary>
    /// Escapes special characters in a string for use in a SQL LIKE clause.
    /// </summary>
    /// <remarks>
    /// This is necessary because the wildcards "%" and "_" have special meanings in LIKE clauses.
    /// The backslash character is used as the escape character.
    /// This is also used for literal backslash characters, so they are also escaped.
    /// </remarks>
    /// <param name="s">The string to escape.</param>
    /// <returns>The escaped string.</returns>
    public static string EscapeLike(string s)
    {
        // Backslash must be replaced first, or the backslashes added for % and _ would themselves
        // be doubled. For example "a_b\c" becomes "a\_b\\c".
        return s
            .Replace(@"\", @"\\")
            .Replace("%", @"\%")
            .Replace("_", @"\_");
    }
}
