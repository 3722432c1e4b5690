using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Collections;

namespace ObjectDumper
{

    /// <summary>
    /// Describes methods to dump objects information
    /// </summary>
    public class Dumper
    {
        #region Public methods

        /// <summary>
        /// Dumps all public properties of an object
        /// </summary>
        /// <param name="obj">Object to dump</param>
        /// <returns>String containing the dump</returns>
        public static string Dump(object obj)
        {
            return Dump(obj, DumpStyle.PublicProperties);
        }

        /// <summary>
        /// Dumps the specified kind of information of an object
        /// </summary>
        /// <param name="obj">Object to dump</param>
        /// <param name="dumpStyle">Kind of information to dump</param>
        /// <returns>String containing the dump</returns>
        public static string Dump(object obj, DumpStyle dumpStyle )
        {
            // A new dumper is made for each call, so the seen objects and the output never carry
            // over between calls.
            VarDumper dumper = new VarDumper();
            dumper.Dump(obj, dumpStyle);
            return dumper.ToString();
        }
        #endregion

        /// <summary>
        /// Dumps an object
        /// </summary>
        private class VarDumper
        {
            #region Private Variables

            // Store the informations of the object
            private StringBuilder result = new StringBuilder();

            // Used to set a limit to the object dump depth
            private int maxRecursion = 10;

            // Store references of objects
            // NB : Some objects reference each other which could cause a infinite recursion, this to avoid it 
            // They are compared by reference, so equal but distinct values are not taken as seen
            private HashSet<object> seenObjects = new HashSet<object>(new ReferenceComparer());

            private class ReferenceComparer : IEqualityComparer<object>
            {
                public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
                public int GetHashCode(object obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
            }

            // Type of info to dump
            private DumpStyle mDumpStyle;

            #endregion

            #region Private Methods

            /// <summary>
            /// External call of Dump
            /// </summary>
            /// <param name="obj">Object to dump</param>
            internal void Dump(object obj, DumpStyle dumpStyle)
            {
                mDumpStyle = dumpStyle;
                // The root object has no member line of its own; only its members appear, starting
                // at depth 0 with no indent.
                DumpObjectMembers(0, string.Empty, obj);
            }

            /// <summary>
            /// For the ToString of the object
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return result.ToString();
            }

            /// <summary>
            /// Dumps the specified members of an object.
            /// </summary>
            /// <param name="recursion">
            /// Current depth of the recursive dumps. This is the control value for stopping the potentially
            /// infinite recursive dumping when dealing with objects with multiple circular references.
            /// </param>
            private void DumpObjectMembers(int recursion, string indent, object obj)
            {
                // Nothing to dump for a null object
                if (obj == null) return;

                // dump a reference to obj that was already displayed
                if (seenObjects.Contains(obj))
                {
                    result.AppendFormat("{0}<already>\r\n", indent);
                    return;
                }
                // The depth check comes after the seen check, so an object already printed shows
                // "<already>" even past the limit; with maxRecursion 10, members at depth 10 are
                // cut and print "<more...>".
                if (recursion >= maxRecursion)
                {
                    result.AppendFormat("{0}<more...>\r\n", indent);
                    return;
                }

                // Only the exact runtime type is checked below, so enums, other primitive types
                // and nullable wrappers are still walked for their members.
                Type objType = obj.GetType();

                // If the obj is simple type, return because nothing to do
                if (SimpleTypes.Contains(objType))
                    return;

                // Add obj to the list of dumped references
                seenObjects.Add(obj);

                // Dump the desired information
                switch ( mDumpStyle )
			    {
			        case DumpStyle.PublicProperties :
                        // For each public property of the object 
                        foreach (PropertyInfo prop in objType.GetProperties())
                        {
                            // Each property is guarded on its own so that a getter that throws
                            // adds an error line and the other properties are still dumped.
                            try
                            {
                                // Avoid this exception : Parameter count mismatch.
                                if (prop.GetIndexParameters().Length > 0)
                                    continue;

                                // Get the value of the property for obj
                                object value = prop.GetValue(obj, null);

                                // Dump the property
                                DumpObjectMember(recursion, indent, prop.Name, prop.PropertyType, value);
                            }
                            catch (Exception ex)
                            {
                                result.AppendFormat("{0}An error occured while dumping property {1}: {2}\r\n",
                                    indent, prop.Name, ex.Message);
                            } 
                        }
                        break;

			        case DumpStyle.PrivateFields :
                        // Public and non-public instance fields are listed; FlattenHierarchy
                        // affects only static members, so it does not change this list.
                        foreach (FieldInfo fi in objType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy))
                        {
                            try
                            {
                                // Get the value of the field for obj
                                object value = fi.GetValue(obj);

                                // Dump the field
                                DumpObjectMember(recursion, indent, fi.Name, fi.FieldType, value);
                            }
                            catch (Exception ex)
                            {
                                result.AppendFormat("{0}An error occured while dumping field {1}: {2}\r\n",
                                    indent, fi.Name, ex.Message);
                            }
                        }

                        break;
			    }
                
            }

            /// <summary>
            /// Dumps the specified object
            /// </summary>
            /// <param name="recursion">
            /// Current depth of the recursive dumps. This is the control value for stopping the potentially
            /// infinite recursive dumping when dealing with objects with multiple circular references.
            /// </param>
            private void DumpObjectMember(int recursion, string indent, string propertyName, Type propertyType, object value)
            {
                // Print the value for a null object
                if (value == null)
                {
                    result.AppendFormat("{0}{1} = null ({2})\r\n",
                        indent, propertyName, propertyType.ToString());
                    return;
                }

                // Print the value
                string dump = value.ToString();
                // Only the printed text is quoted; typeName below is still compared with the
                // unquoted value, so a string never takes the short form.
                if (value is string)        // So we can see leading/trailing whitespace, etc.
                    dump = "\"" + dump + "\"";

                string typeName = value.GetType().ToString();

                // 'dump' and 'typeName' match when the type of 'value'
                // does not override ToString.
                // in these cases, no need for the extra '(type)' detail
                if (dump == typeName)
                {
                    result.AppendFormat("{0}{1} ({2})\r\n",
                        indent, propertyName, typeName);
                }
                else
                {
                    result.AppendFormat("{0}{1} = {2} ({3})\r\n",
                        indent, propertyName, dump, typeName);
                }

                // Dump Property of this value object
                DumpObjectMembers(recursion + 1, indent + " | ", value);
                
                // If this value is a collection
                if ((value is IEnumerable) && !(value is string))
                {
                    int index = 0;

                    // We set indeterminate type
                    Type valType = typeof(object);
                    // A failure while enumerating, such as a collection changed during the loop,
                    // stops the listing; the elements already printed stay in the output, followed
                    // by the error line.
                    try
                    {
                         // Dump each object in the collection
                        foreach (object val in (IEnumerable)value)
                            DumpObjectMember(recursion + 1, indent, String.Format("{0}[{1}]", propertyName, index++),valType, val);
                    }

                    catch (Exception ex)
                    {
                        result.AppendFormat("{0}An error occured while enumerating {1} : {2}\r\n",
                            indent, propertyName, ex.Message);
                    }
                }
            }
            #endregion

            #region Simple Types

            // Simple types to compare with, when dumping
            private static HashSet<Type> SimpleTypes = new HashSet<Type>()
            {
                typeof(UInt16),
                typeof(UInt32),
                typeof(UInt64),
                typeof(Int16),
                typeof(Int32),
                typeof(Int64),
                typeof(Byte),
                typeof(DateTime),
                typeof(Single),
                typeof(Double),
                typeof(Decimal),
                typeof(Boolean),
                typeof(Char),
                typeof(String),
                typeof(string)
            };
            #endregion

        }

        #region Dumping styles
        /// <summary>
        /// Dumping styles, precise the type of information to dump
        /// </summary>
        public enum DumpStyle
        {
            PublicProperties,
            PrivateFields
        }
        #endregion
    }

}
