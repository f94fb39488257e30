/*
 * Pairs each @name found in the SQL text, in order of appearance, with the value at the same
 * index, throwing when the counts differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxveVex
{
    public class Util
    {
        internal static Parameter[] GetParameters(string commandText, params object[] parameters)
        {
            List<Parameter> parameterList = new List<Parameter>();
            // A repeated name counts twice, and @words inside string literals count too. Example:
            // "a = @a AND b = @b" with (1, 2) gives @a = 1 and @b = 2.
            MatchCollection matches = Regex.Matches(commandText, @"@\w{1,}");
            if (matches.Count != parameters.Length)
                throw new Exception("传入的参数与匹配的参数数目不一致，请检查SQL语句中“@”与参数数目是否匹配");
            for (int i = 0; i < parameters.Length; i++)
            {
                parameterList.Add(new Parameter(matches[i].Value, parameters[i]));
            }
            return parameterList.ToArray();
        }

    }
}
