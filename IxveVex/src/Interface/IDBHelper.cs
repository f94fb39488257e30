/*
 * Maps plain classes to tables by reflection, on top of a few database calls that each backend
 * supplies. Reads build a SELECT with GetSelectCommand, which can LEFT JOIN one table per
 * class-typed property, run it through the backend's ExecuteAsDataTable, and turn rows back into
 * objects with DataTableToEntity and SetProperty; these depend on the column aliases
 * GetFieldsAsFields produces. Insert, Update and Delete build their text from GetFieldNames and
 * bind values from GetParameters, whose "@Property" names must match the placeholders in that
 * text. Key columns come from the backend's GetKeyFieldName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Data.OleDb;

namespace IxveVex.Interface
{
    /// <summary>
    /// Has no fields; every member works only from the type argument or entity passed in and from
    /// the calls the subclass implements.
    /// </summary>
    public abstract class IDBHelper
    {
        #region public 抽象方法（需要由子类实现）

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="sqlCommand">sql语句</param>
        /// <param name="parameters">参数列表</param>
        /// <returns></returns>
        public abstract DataTable ExecuteAsDataTable(string sqlCommand, params Parameter[] parameters);




        /// <summary>
        /// 执行SQL语句，返回list集合
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="parameters">参数列表</param>
        /// <returns></returns>
        public abstract List<string> ExecuteAsStringList(string commandText, params Parameter[] parameters);
        /// <summary>
        /// 执行非查询SQL语句
        /// </summary>
        /// <param name="commandText">sql语句</param>
        /// <param name="parameters">参数列表</param>
        /// <returns></returns>
        public abstract int ExecuteNonQuery(string commandText, params Parameter[] parameters);
        /// <summary>
        /// 执行查询SQL语句，返回结果集的第一行的第一列的值
        /// </summary>
        /// <param name="commandText">sql语句</param>
        /// <param name="parameters">参数列表</param>
        /// <returns></returns>
        public abstract object ExecuteScalar(string commandText, params Parameter[] parameters);

        /// <summary>
        /// 测试连接状态
        /// </summary>
        /// <returns></returns>
        public abstract bool TestConnectionState();

        /// <summary>
        /// 获取指定表格的关键字段字段的名称
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>表格的关键字段</returns>
        public abstract string GetKeyFieldName(string tableName);
        #endregion

        #region internal 内部方法

        /// <summary>
        /// Builds the whole read statement. Example: Person with Id and Dept (a Department class
        /// keyed by Id), with getChildData true, gives "SELECT t_Main.[Id] AS
        /// t_Main_Id,t_Main.[Dept] AS t_Main_Dept,t_Dept.[Id] AS t_Dept_Id,... FROM [Person] t_Main
        /// LEFT JOIN [Department] t_Dept ON t_Main.[Dept] = t_Dept.[Id]", followed by " WHERE " and
        /// sqlWhere when that is not empty.
        /// </summary>
        private string GetSelectCommand<T>(string sqlWhere, bool getChildData) where T : class, new()
        {
            Type type = typeof(T);

            string selectCommand = "SELECT " + GetFieldsAsFields(type, "t_Main");

            string fromCommand = "FROM [" + GetTableName<T>() + "] t_Main";

            if (getChildData)
            {
                PropertyInfo[] properties = type.GetProperties();
                foreach (PropertyInfo property in properties)
                {
                    //如果属性的类型是Class类并且不是String类
                    if (property.PropertyType.IsClass && (property.PropertyType.Module.Name != "mscorlib.dll"))
                    {
                        string childTableName = GetTableName(property.PropertyType);
                        // With the backends shown this is a schema query, run once per child
                        // property on every call.
                        string childKeyFieldName = GetKeyFieldName(childTableName);

                        string childSelectCommand = GetFieldsAsFields(property.PropertyType, "t_" + property.Name);
                        // A child class with no public properties yields null and adds no columns,
                        // but its join is still added below.
                        if (childSelectCommand != null)
                            selectCommand = selectCommand + "," + childSelectCommand;

                        // The main table's column named after the property (not its attribute
                        // Name) is matched to the child's key; LEFT JOIN keeps main rows whose
                        // reference is null or unmatched, leaving their t_<Property>_ columns
                        // DBNull.
                        fromCommand = fromCommand + " LEFT JOIN [" + childTableName + "] t_" + property.Name + " ON t_Main.[" + property.Name + "] = t_" + property.Name + ".[" + childKeyFieldName + "]";
                    }
                }
            }

            if (!string.IsNullOrEmpty(sqlWhere))
            {
                // The WHERE follows every join, so sqlWhere may use the t_Main and t_<Property>
                // aliases.
                fromCommand = fromCommand + " WHERE " + sqlWhere;
            }
            fromCommand = selectCommand + " " + fromCommand;
            return fromCommand;
        }

        #region 形成SQL语句

        internal string GetFieldNames(PropertyInfo[] properties, ExecuteType type)
        {
            return GetFieldNames(properties, type, string.Empty);
        }

        internal string GetFieldNames(PropertyInfo[] properties, ExecuteType executeType, string prefix)
        {
            string fields = string.Empty;

            // No public properties throws, whereas every property being filtered out returns an
            // empty string.
            if (properties.Length == 0) throw new Exception("传入的类型不包含任何属性，解析终止");

            foreach (PropertyInfo property in properties)
            {
                object[] customAttributes = property.GetCustomAttributes(typeof(DBHelperFieldAttribute), true);


                DBHelperFieldAttribute dBHelperField = customAttributes.Length == 0 ? null : (DBHelperFieldAttribute)customAttributes[0];


                if (executeType == ExecuteType.Insert && dBHelperField != null && !dBHelperField.CanInsert)
                {
                    continue;
                }
                if (executeType == ExecuteType.Update && dBHelperField != null && !dBHelperField.CanUpdate)
                    continue;
                if (executeType == ExecuteType.Select && dBHelperField != null && !dBHelperField.CanSelect)
                    continue;
                if (dBHelperField != null && dBHelperField.Filter == true)
                    continue;

                string name = (dBHelperField != null && !string.IsNullOrEmpty(dBHelperField.Name)) ? dBHelperField.Name : property.Name;

                if (prefix == string.Empty)
                    fields = fields + name + ",";
                else
                    fields += (dBHelperField != null && dBHelperField.InsertValue != null) ? dBHelperField.InsertValue + "," : prefix + property.Name + ",";

            }
            if (fields == string.Empty) return string.Empty;
            fields = fields.Substring(0, fields.Length - 1);
            return fields;
        }

        #region 将DataRow 值赋给属性
        /// <summary>
        /// Copies one row into entity, reading columns named
        /// "&lt;sqlTableName&gt;_&lt;Property&gt;" to match the aliases from GetFieldsAsFields, or
        /// named like the properties when sqlTableName is empty.
        /// </summary>
        private void SetProperty(object entity, string sqlTableName, DataRow row, List<object> childEntityList)
        {
            Type entityType = entity.GetType();
            PropertyInfo[] properties = entityType.GetProperties();
            foreach (PropertyInfo property in properties)
            {
                object[] customAttributes = property.GetCustomAttributes(typeof(DBHelperFieldAttribute), true);
                DBHelperFieldAttribute dBHelperField = customAttributes.Length == 0 ? null : (DBHelperFieldAttribute)customAttributes[0];

                if (dBHelperField != null && dBHelperField.Filter == true)
                    continue;
                // The column must exist, since the DataRow indexer throws for an unknown name; a
                // DBNull value leaves the property at its default, so a null foreign key leaves a
                // child property null.
                string fieldName;
                if (!string.IsNullOrEmpty(sqlTableName))
                    fieldName = sqlTableName + "_" + property.Name;
                else
                    fieldName = property.Name;

                //将属性值设置为字段值
                if (row[fieldName] == DBNull.Value) continue;
                // Value types and mscorlib classes are copied from the column; every other class
                // is handled as a child reference in the else branch.
                if (!property.PropertyType.IsClass || (property.PropertyType.Module.Name == "mscorlib.dll"))
                {
                    //类型不同
                    if (property.PropertyType.FullName.IndexOf(row[fieldName].GetType().Name) == -1 && property.PropertyType != row[fieldName].GetType())
                    {
                        // Reached only on a type mismatch: a value passes untouched when its type
                        // equals the property type or its short name appears in the property
                        // type's full name, so an Int32 column fills an int? property because
                        // "Int32" is inside the Nullable`1 full name. Only the SQLite backend gets
                        // the conversions below; any other mismatch throws.
                        if (this is IxveVex.SQLite.SQLiteDBHelper)
                        {
                            //sqlite的类型转换错误
                            if (row[fieldName].GetType() == typeof(Int64) && Config.Int64ToInt32)
                            {
                                // Convert.ToInt32 throws OverflowException for values outside the
                                // Int32 range, e.g. 3000000000.
                                property.SetValue(entity, Convert.ToInt32(row[fieldName]), null);
                                continue;
                            }
                            if (row[fieldName].GetType() == typeof(string) && property.PropertyType == typeof(char))
                            {
                                // Convert.ToChar on a string accepts only a one-character string
                                // and throws FormatException otherwise, e.g. for "AB".
                                property.SetValue(entity, Convert.ToChar(row[fieldName]), null);
                                continue;
                            }
                        }
                        throw new Exception(string.Format("无法将字段{0}类型{1}转换为{2}类型", property.Name, property.PropertyType.FullName, row[fieldName].GetType().FullName));
                    }
                    property.SetValue(entity, row[fieldName], null);
                }
                else
                {
                    // The column holds the main row's foreign key, and the child gets only that
                    // key here; DataTableToEntity fills its other properties when getChildData is
                    // set. This runs even without joins, so a class-typed property with a non-null
                    // column always ends up as a key-only child.
                    string childTableName = GetTableName(property.PropertyType);
                    string childKeyFieldName = GetKeyFieldName(childTableName);

                    // The child type needs a public parameterless constructor.
                    object childEntity = property.PropertyType.GetConstructor(new Type[0]).Invoke(null);
                    if (childEntityList != null)
                        childEntityList.Add(childEntity);
                    Type childEntityType = childEntity.GetType();

                    // The child class must have a property named exactly like its table's
                    // primary-key column.
                    PropertyInfo childKeyProperty = childEntityType.GetProperty(childKeyFieldName);



                    Type childDataRowKeyType = row[fieldName].GetType();
                    // The match is exact, and Int64ToInt32 is not applied here, so an int key
                    // property against an Int64 column value throws.
                    if (childKeyProperty.PropertyType != childDataRowKeyType)
                    {
                        throw new Exception(entityType.FullName + "." + property.Name + "." + childKeyFieldName + " 属性是 " + childKeyProperty.PropertyType.FullName + " ，无法与数据库表 " + childTableName + " 字段 " + property.Name + " 类型 " + childDataRowKeyType.FullName + " 进行匹配。");
                    }

                    childKeyProperty.SetValue(childEntity, row[fieldName], null);
                    property.SetValue(entity, childEntity, null);

                }
            }
        }
        #endregion

        internal string GetTableName<T>() where T : class, new()
        {
            Type type = typeof(T);
            return GetTableName(type);
        }

        /// <summary>
        /// A DBHelperTableAttribute declared on the type itself gives the name when set (base-class
        /// attributes are not consulted); otherwise the class name is used, e.g. class Person reads
        /// table Person.
        /// </summary>
        internal string GetTableName(Type type)
        {
            object[] objs = type.GetCustomAttributes(typeof(DBHelperTableAttribute), false);
            if (objs.Length == 0) return type.Name;
            DBHelperTableAttribute tableAttr = (DBHelperTableAttribute)objs[0];
            if (string.IsNullOrEmpty(tableAttr.Name)) return type.Name;
            return tableAttr.Name;
        }

        /// <summary>
        /// Produces "alias.[Prop] AS alias_Prop" for every unfiltered property; an alias can't
        /// reach past this naming, since SetProperty reads the same form.
        /// </summary>
        internal string GetFieldsAsFields(Type entityType, string tableName)
        {
            string fields = string.Empty;
            // Unlike GetFieldNames, only Filter is honoured here; CanSelect and the attribute's
            // Name leave the selected columns unchanged.
            if (!entityType.IsClass) throw new Exception("传入的类型不是Class类，无法解析");

            PropertyInfo[] properties = entityType.GetProperties();
            // GetSelectCommand skips a null result; when every property is filtered an empty
            // string comes back instead.
            if (properties.Length == 0) return null;

            foreach (PropertyInfo property in properties)
            {
                object[] customAttributes = property.GetCustomAttributes(typeof(DBHelperFieldAttribute), true);


                DBHelperFieldAttribute dBHelperField = customAttributes.Length == 0 ? null : (DBHelperFieldAttribute)customAttributes[0];


                if (dBHelperField != null && dBHelperField.Filter == true)
                    continue;

                fields = fields + tableName + ".[" + property.Name + "]" + " AS " + tableName + "_" + property.Name + ",";

            }
            if (fields == string.Empty) return string.Empty;
            fields = fields.Substring(0, fields.Length - 1);
            return fields;

        }

        /// <summary>
        /// Makes one "@"+property.Name parameter per unfiltered property. Inserts leave out
        /// CanInsert false properties; updates bind every unfiltered one, the key included, which
        /// Update's WHERE clause needs.
        /// </summary>
        private Parameter[] GetParameters<T>(T entity, bool isUpdate) where T : class, new()
        {
            List<Parameter> paraList = new List<Parameter>();

            Type entityType = entity.GetType();
            if (!entityType.IsClass) throw new Exception("传入的类型不是Class类，无法解析");

            PropertyInfo[] properties = entityType.GetProperties();
            if (properties.Length == 0) throw new Exception("传入的类型不包含任何属性，解析终止");

            foreach (PropertyInfo property in properties)
            {
                object value = property.GetValue(entity, null);

                object[] customAttributes = property.GetCustomAttributes(typeof(DBHelperFieldAttribute), true);


                DBHelperFieldAttribute dBHelperField = customAttributes.Length == 0 ? null : (DBHelperFieldAttribute)customAttributes[0];


                if (dBHelperField != null && dBHelperField.Filter == true)
                    continue;
                if ((dBHelperField != null && !isUpdate) && !dBHelperField.CanInsert)
                {
                    continue;
                }

                // A child object is replaced by the value of its property named like its table's
                // key column, so the stored column gets the foreign key; a null child is passed on
                // as null.
                if (property.PropertyType.IsClass && (property.PropertyType.Module.Name != "mscorlib.dll") && value != null)
                {
                    //如果属性是一个Entity
                    Type type = value.GetType();
                    //将name修改为对应表的key值
                    string tableName = GetTableName(type);
                    string keyFieldName = GetKeyFieldName(tableName);

                    value = value.GetType().GetProperty(keyFieldName).GetValue(value, null);
                }
                // An enum is stored as its number, which is what loading reads back.
                if (property.PropertyType.IsEnum)
                    value = Convert.ChangeType(value, Enum.GetUnderlyingType(property.PropertyType));
                // byte[] gets DbType.Binary explicitly; other values use whatever the two-argument
                // Parameter constructor sets.
                if (property.PropertyType == typeof(byte[]))
                {
                    paraList.Add(new Parameter("@" + property.Name, value, DbType.Binary));
                }
                else
                    paraList.Add(new Parameter("@" + property.Name, value));
            }
            return paraList.ToArray();

        }
        #endregion

        #endregion

        #region public 实现接口的方法
        public DataTable ExecuteAsDataTable(string sqlCommand)
        {
            return ExecuteAsDataTable(sqlCommand, new Parameter[0]);
        }

        public DataTable ExecuteAsDataTable(string sqlCommand, params object[] parameters)
        {
            Parameter[] parameterStruct = Util.GetParameters(sqlCommand, parameters);
            return ExecuteAsDataTable(sqlCommand, parameterStruct);
        }

        /// <summary>
        /// Without t_Main_ columns in the result, every unfiltered property needs a column with its
        /// own name.
        /// </summary>
        public List<T> ExecuteAsEntityList<T>(string commandText, params Parameter[] parameters) where T : class, new()
        {
            DataTable dataTable = ExecuteAsDataTable(commandText, parameters);

            return DataTableToEntity<T>(dataTable, false);
        }

        public List<T> ExecuteAsEntityList<T>(string commandText) where T : class, new()
        {
            DataTable dataTable = ExecuteAsDataTable(commandText);

            return DataTableToEntity<T>(dataTable, false);

        }

        /// <summary>
        /// With getChildData the result must carry t_&lt;Property&gt;_ columns for each child, as
        /// GetSelectCommand produces; a hand-written query needs the same aliases.
        /// </summary>
        public List<T> ExecuteAsEntityList<T>(string commandText, bool getChildData) where T : class, new()
        {
            DataTable dataTable = ExecuteAsDataTable(commandText);
            return DataTableToEntity<T>(dataTable, getChildData);
        }

        public List<T> ExecuteAsEntityList<T>(string commandText, params object[] parameters) where T : class, new()
        {
            Parameter[] parameterStruct = Util.GetParameters(commandText, parameters);

            DataTable dataTable = ExecuteAsDataTable(commandText, parameterStruct);

            return DataTableToEntity<T>(dataTable, false);
        }

        public List<T> ExecuteAsEntityList<T>(string commandText, bool getChildData, params object[] parameters) where T : class, new()
        {
            Parameter[] parameterStruct = Util.GetParameters(commandText, parameters);

            DataTable dataTable = ExecuteAsDataTable(commandText, parameterStruct);

            return DataTableToEntity<T>(dataTable, getChildData);
        }


        public List<T> GetBySQL<T>(string sqlWhereText, bool getChildData, params Parameter[] parameters) where T : class, new()
        {
            string selectCommand = GetSelectCommand<T>(sqlWhereText, getChildData);
            DataTable dataTable = ExecuteAsDataTable(selectCommand, parameters);

            return DataTableToEntity<T>(dataTable, getChildData);
        }

        public List<T> GetBySQL<T>(string sqlWhereText, bool getChildData, params object[] parameters) where T : class, new()
        {
            string selectCommand = GetSelectCommand<T>(sqlWhereText, getChildData);
            return ExecuteAsEntityList<T>(selectCommand, getChildData, parameters);
        }

        public List<T> GetBySQL<T>(string sqlWhereText, params Parameter[] parameters) where T : class, new()
        {
            string selectCommand = GetSelectCommand<T>(sqlWhereText, false);
            return ExecuteAsEntityList<T>(selectCommand, parameters);
        }

        public List<T> GetBySQL<T>(string sqlWhereText, params object[] parameters) where T : class, new()
        {
            string selectCommand = GetSelectCommand<T>(sqlWhereText, false);
            return ExecuteAsEntityList<T>(selectCommand, false, parameters);
        }

        public List<T> GetBySQL<T>(string sqlWhereText,bool getChildData) where T : class, new()
        {
            string selectCommand = GetSelectCommand<T>(sqlWhereText, getChildData);
            return this.ExecuteAsEntityList<T>(selectCommand, getChildData);
        }

        public List<T> GetBySQL<T>(bool getChildData) where T : class, new()
        {
            string selectCommand = GetSelectCommand<T>(null, getChildData);
            return this.ExecuteAsEntityList<T>(selectCommand, getChildData);
        }

        public List<T> GetBySQL<T>(string sqlWhereText) where T:class,new ()
        {

            string selectCommand = GetSelectCommand<T>(sqlWhereText, false);
            return ExecuteAsEntityList<T>(selectCommand);

        }

        public List<T> GetBySQL<T>() where T:class,new ()
        {
            string selectCommand = GetSelectCommand<T>(null, false);
            return ExecuteAsEntityList<T>(selectCommand);
        }

        public int ExecuteNonQuery(string commandText)
        {

            return ExecuteNonQuery(commandText, new Parameter[0]);
        }

        public int ExecuteNonQuery(string commandText, params object[] parameters)
        {

            return ExecuteNonQuery(commandText, Util.GetParameters(commandText, parameters));
        }

        public bool Insert<T>(T entity) where T : class , new()
        {
            string tableName = GetTableName<T>();

            PropertyInfo[] properties = typeof(T).GetProperties();

            string sqlCommand = string.Format("INSERT INTO [{0}]({1}) VALUES({2})", tableName, GetFieldNames(properties, ExecuteType.Insert), GetFieldNames(properties, ExecuteType.Insert, "@"));
            return ExecuteNonQuery(sqlCommand, GetParameters<T>(entity, false)) > 0;
        }

        public bool Update<T>(T entity) where T : class , new()
        {
            string tableName = GetTableName<T>();

            string[] fields = GetFieldNames(typeof(T).GetProperties(), ExecuteType.Update).Split(',');
            string updateCommand = string.Empty;

            foreach (string field in fields)
            {
                // Each column name is looked up as a property of T, and only attributes declared
                // directly on it are read.
                object[] customAttributes = typeof(T).GetProperty(field).GetCustomAttributes(typeof(DBHelperFieldAttribute), false);

                DBHelperFieldAttribute dBHelperField = null;
                if (customAttributes.Length > 0)
                    dBHelperField = (DBHelperFieldAttribute)customAttributes[0];
                if (dBHelperField == null || dBHelperField.UpdateValue == null)
                {
                    updateCommand += "[" + field + "]" + " = " + "@" + field + ",";
                }
                else
                    updateCommand += "[" + field + "]" + " = " + dBHelperField.UpdateValue + ",";
            }
            updateCommand = updateCommand.Substring(0, updateCommand.Length - 1);
            string sqlCommand = string.Format("Update {0} SET {1} WHERE [{2}] = @{2}", tableName, updateCommand, GetKeyFieldName<T>());
            return ExecuteNonQuery(sqlCommand, GetParameters<T>(entity, true)) > 0;
        }

        public bool Delete<T>(object keyValue) where T : class, new()
        {
            string tableName = GetTableName<T>();
            string sqlCommand = string.Format("DELETE FROM {0} WHERE {1} = @{1}", tableName, GetKeyFieldName<T>());
            return ExecuteNonQuery(sqlCommand, keyValue) > 0;
        }
        /// <summary>
        /// Fills one T per row from "t_Main_" columns, or from columns named like the properties
        /// when the result has no "t_Main_" column; with getChildData each non-null child is then
        /// filled again from its "t_&lt;Property&gt;_" columns.
        /// </summary>
        public List<T> DataTableToEntity<T>(DataTable dt, bool getChildData) where T : class, new()
        {
            List<T> entityList = new List<T>();
            List<object> childEntityList = new List<object>();//记录子实体类
            // A single column starting with t_Main_ switches every property to the aliased names.
            string mainTableName = dt.Columns.Cast<DataColumn>().Any(column => column.ColumnName.StartsWith("t_Main_")) ? "t_Main" : null;
            foreach (DataRow row in dt.Rows)
            {
                try
                {
                    T entity = new T();
                    Type entityType = entity.GetType();
                    // This first pass also creates the key-only child objects.
                    SetProperty(entity, mainTableName, row, childEntityList);
                    if (getChildData)
                    {
                        PropertyInfo[] properties = entityType.GetProperties();
                        foreach (PropertyInfo property in properties)
                        {
                            //如果属性的类型是Class类并且不是String类
                            if (property.PropertyType.IsClass && (property.PropertyType.Module.Name != "mscorlib.dll"))
                            {
                                object childEntity = entityType.GetProperty(property.Name).GetValue(entity, null);
                                // A child is null when its key column was DBNull, which skips
                                // unmatched LEFT JOIN rows; otherwise its own t_<Property>_
                                // columns are written over it, key included.
                                if (childEntity != null)
                                    SetProperty(childEntity, "t_" + property.Name, row, null);
                            }
                        }
                    }
                    childEntityList.Clear();
                    entityList.Add(entity);

                }
                catch (Exception)
                {
                    throw;
                }
            }
            return entityList;
        }

        /// <summary>
        /// Resolves T's table name, then asks the backend for that table's key column.
        /// </summary>
        public string GetKeyFieldName<T>() where T : class , new()
        {
            string tableName = GetTableName<T>();
            return GetKeyFieldName(tableName);
        }
        #endregion
    }
}
