using System;

namespace IxveVex.Interface
{
    /// <summary>
    /// Per-property mapping options; a property without this attribute is mapped by its own name
    /// and takes part in every statement.
    /// </summary>
    public class DBHelperFieldAttribute : Attribute
    {
        /// <summary>
        /// 字段名称
        /// </summary>
        public string Name = null;
        /// <summary>
        /// 更新时默认值，未设置时，则获取对象中对应属性的值。
        /// </summary>
        public object UpdateValue = null;
        /// <summary>
        /// 插入时默认值，未设置时为""
        /// </summary>
        public object InsertValue = null;
        /// <summary>
        /// 该列是否支持UPDATE操作
        /// </summary>
        public bool CanUpdate = true;
        /// <summary>
        /// 该列是否支持INSERT操作
        /// </summary>
        public bool CanInsert = true;
        /// <summary>
        /// 该列是否支持SELECT操作
        /// </summary>
        public bool CanSelect = true;
        /// <summary>
        /// 该属性在执行select,insert,update,时是否被忽略
        /// </summary>
        public bool Filter = false;


    }

    /// <summary>
    /// Maps a class to a table; with no attribute or an empty Name the class name is used as the
    /// table name.
    /// </summary>
    public class DBHelperTableAttribute : Attribute
    {
        public string Name = null;

    }



}
