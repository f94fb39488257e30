/*
 * Holds one SQL parameter's name, value, DbType, direction and size; MSSqlDBHelper.AddParameter
 * copies these into a SqlParameter.
 */
using System;
using System.Data;

namespace IxveVex
{
    public class Parameter
    {
        public String name;
        public DbType type;
        public object value;
        public ParameterDirection Direction = ParameterDirection.Input;
        /// <summary>
        /// No constructor sets size, so every parameter reaches the provider with int.MaxValue.
        /// </summary>
        public int size = int.MaxValue;

        public Parameter(String name, Object value)
        {
            this.name = name;
            // Infers the DbType from the runtime value: byte[] gives Binary, bool gives Boolean
            // and DateTime gives DateTime. Anything else, including null or an int such as 5, is
            // typed String.
            if (value is byte[])
                type = DbType.Binary;
            else if (value is bool)
                type = DbType.Boolean;
            else if (value is DateTime)
                type = DbType.DateTime;
            else
                type = DbType.String;
            this.value = value;
        }

        public Parameter(String name, Object value, DbType type)
        {
            this.name = name;
            this.type = type;
            this.value = value;
        }

        public Parameter(String name, Object value, DbType type, ParameterDirection direction)
        {
            this.name = name;
            this.value = value;
            this.type = type;
            this.Direction = direction;
        }
    }
}
