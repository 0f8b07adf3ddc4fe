// Small working replacement of a third-party asset (RuntimeInspector's variable listing).
using System;
using System.Reflection;

namespace RuntimeInspectorNamespace
{
    public static class RuntimeInspectorUtils
    {
        /// <summary>The public instance fields of type, in declaration order.</summary>
        public static MemberInfo[] GetAllVariables(this Type type)
        {
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            var members = new MemberInfo[fields.Length];
            Array.Copy(fields, members, fields.Length);
            return members;
        }
    }
}
