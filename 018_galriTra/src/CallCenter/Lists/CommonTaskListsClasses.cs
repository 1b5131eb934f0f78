/*
 * Defines the column kinds and column data types for task lists, plus a callback signature that
 * carries a task list's info.
 */
using lanvaria.Objects;

namespace galriTra.CallCenter.Lists
{
    public enum EColumnType
    {
        /// <summary>
        /// None is 0, so an unset column type reads as None; the rest count up from Id = 1 to
        /// SkillTags = 6.
        /// </summary>
        None = 0,
        Id,
        Name,
        Phone,
        Information,
        Operator,
        SkillTags
    }

    public enum EColumnDataType
    {
        Int = 0,
        Float,
        NVarchar,
        NText,
        Datetime,
        Uniqueidentifier,
        Bit
    }

    public delegate void TaskListEventHandler(CTaskListInfo listInfo);
}
