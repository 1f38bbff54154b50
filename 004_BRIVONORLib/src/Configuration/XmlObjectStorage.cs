/*
 * Writes an object graph to an XML file by reflection and reads it back into an existing or new
 * object. Save names the root after the type, then SaveProperties, SavePrimitive and SaveIList
 * recurse: primitives, enums, strings and DateTime become element text, lists get one child per
 * item, and other objects get one child per non-null writable public property. Load walks the same
 * shape back through LoadProperties, LoadPrimitive and LoadIList, with SearchType resolving the
 * type names written where a runtime type differs from the expected one. The throwErrors flag
 * decides whether bad input raises an XmlException carrying line and position or is skipped.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Globalization;
using System.Collections;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BRIVONOR.Lib.Configuration
{
    public class XmlObjectStorage
    {
        /// <summary>
        /// Numbers are formatted and parsed with a fixed en-us culture, so 1.5 is written as "1.5"
        /// whatever the machine's culture is.
        /// </summary>
        private static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("en-us");
        /// <summary>
        /// DateTime text uses de-de on both save and load; changing only one side stops earlier
        /// files from reading back.
        /// </summary>
        private static readonly CultureInfo DateTimeCulture = CultureInfo.GetCultureInfo("de-de");
        private static readonly BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public;

        /// <summary>
        /// When true, load errors propagate and unknown elements are rejected; when false, Load
        /// returns whatever it managed to fill.
        /// </summary>
        private bool mThrowErrors;

        public XmlObjectStorage(bool throwErrors)
        {
            mThrowErrors = throwErrors;
        }

        // save whole tree
        public void Save(object obj, string filename, bool fullAccessToEveryone)
        {
            XmlDocument doc = new XmlDocument();
            // A list root is named after its first generic argument, so a List<Foo> root becomes
            // <Foo>, while an array or a non-generic list becomes <List>.
            if (obj is IList)
            {
                Type[] typeArgs = obj.GetType().GetGenericArguments();
                string name = typeArgs.Length > 0 ? typeArgs[0].Name : "List";
                XmlNode node = doc.CreateElement(name);
                doc.AppendChild(node);
                SaveIList(obj, node);
            }
            else
            {
                XmlNode node = doc.CreateElement(obj.GetType().Name);
                doc.AppendChild(node);
                SaveProperties(obj, node);
            }
            // With whitespace not preserved, XmlDocument.Save writes the tree indented.
            doc.PreserveWhitespace = false;

            doc.Save(filename);

            // Grants the world SID full control; the file must already exist, so this has to
            // follow doc.Save. Only Windows has file ACLs.
            if (fullAccessToEveryone && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                FileSecurity fileSecurity = System.IO.File.GetAccessControl(filename);
                SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl, AccessControlType.Allow));
                System.IO.File.SetAccessControl(filename, fileSecurity);
            }
        }

        // save object properties
        private void SaveProperties(object obj, XmlNode node)
        {
            Type type = obj.GetType();

            // save Type comments
            StorageCommentAttribute comment = Attribute.GetCustomAttribute(type, typeof(StorageCommentAttribute)) as StorageCommentAttribute;
            // Type comments are prepended to the parent node, so they sit ahead of all its
            // children (for the root, before the root element), and because each goes to the
            // front, lines {"a","b"} come out as b then a.
            if (comment != null)
                foreach (string s in comment.Text)
                {
                    XmlNode comNode = node.OwnerDocument.CreateComment(' ' + s + ' ');
                    node.ParentNode.PrependChild(comNode);
                }

            PropertyInfo[] props = type.GetProperties(MemberFlags);
            // Read-only and indexed properties are skipped; LoadProperties applies the same
            // filter, so both sides see the same property set.
            foreach (PropertyInfo prop in props)
                if (!Attribute.IsDefined(prop, typeof(ExcludeFromStorageAttribute)) && prop.CanWrite &&
                    prop.GetGetMethod().GetParameters().Length <= 0)
                {
                    // save property comments
                    comment = Attribute.GetCustomAttribute(prop, typeof(StorageCommentAttribute)) as StorageCommentAttribute;
                    // Property comments go inside the owner element, just ahead of the property's
                    // own element.
                    if (comment != null)
                        foreach (string s in comment.Text)
                        {
                            XmlNode comNode = node.OwnerDocument.CreateComment(' ' + s + ' ');
                            node.AppendChild(comNode);
                        }

                    object value = prop.GetValue(obj, null);
                    // A short storage value becomes the owner element's own text, and break ends
                    // the loop, so no property after it in GetProperties order is written; a value
                    // SavePrimitive rejects writes nothing.
                    if (Attribute.IsDefined(prop, typeof(ShortStorageTargetAttribute)))
                    {
                        // save short storage property as text of the node
                        if (value != null)
                            SavePrimitive(value, node);
                        break;
                    }

                    // A null value writes no element, so loading leaves that property at whatever
                    // the target object already holds.
                    if (value != null)
                    {
                        XmlNode propNode = node.OwnerDocument.CreateElement(prop.Name);   // save like property name
                        node.AppendChild(propNode);
                        // store non-inherited type as "type" attribute
                        Type declaredType = prop.PropertyType;
                        Type actualType = value.GetType();
                        // A runtime type other than the declared one is recorded for SearchType:
                        // an object property holding an int gets type="Int32" because both types
                        // share the System namespace, while a type from another namespace gets its
                        // full name.
                        if (actualType != declaredType)
                        {
                            XmlAttribute typeAttr = node.OwnerDocument.CreateAttribute("type");
                            typeAttr.InnerText = declaredType.Namespace == actualType.Namespace ? actualType.Name : actualType.FullName;
                            propNode.Attributes.SetNamedItem(typeAttr);
                        }
                        // The value is tried as text first, then as a list, then as a nested
                        // object; LoadProperties tries the same order.
                        if (!(SavePrimitive(value, propNode) ||
                            SaveIList(value, propNode)))
                            SaveProperties(value, propNode);    // sub element
                    }
                }
        }

        // save primitive properties as primitive XmlNode.InnerText
        private bool SavePrimitive(object obj, XmlNode node)
        {
            Type type = obj.GetType();
            // Only these types become text; decimal, for one, is not IsPrimitive and goes on to
            // the list and property steps.
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime))
            {
                IFormattable format = obj as IFormattable;
                // Numbers, enums and DateTime are IFormattable and use "G", which gives enum
                // names; bool, char and string use ToString, so true is written "True", which
                // bool.Parse reads back.
                if (format != null)
                    node.InnerText = format.ToString("G", type == typeof(DateTime) ? DateTimeCulture : Culture);
                else
                    node.InnerText = obj.ToString();
                return true;
            }
            else
                return false;
        }

        // save lists (including arrays) by child nodes in XML
        private bool SaveIList(object obj, XmlNode node)
        {
            IList list = obj as IList;
            if (list == null)
                return false;
            // get type of list elements (based on generic type argument)
            Type t = obj.GetType();
            Type elemType;
            if (t.IsArray)
                elemType = t.GetElementType();
            else
            {
                Type[] typeArgs = t.GetGenericArguments();
                elemType = typeArgs.Length == 0 ? typeof(object) : typeArgs[0];
            }
            for (int i = 0; i < list.Count; i++)
            {
                // Null list elements are skipped.
                if (list[i] == null)
                    continue;
                // Since nulls leave no element, a reloaded list or array holds only the non-null
                // items, closed up.
                Type type = list[i].GetType();
                // Children are named by runtime type, shortened when it shares the element type's
                // namespace: a List<int> gives <Int32> children, and a List<object> holding a
                // string gives <String>.
                string name = elemType.Namespace == type.Namespace ? type.Name : type.FullName;
                XmlNode newNode = node.OwnerDocument.CreateElement(name);
                node.AppendChild(newNode);
                if (!(SavePrimitive(list[i], newNode) ||
                    SaveIList(list[i], newNode)))
                    SaveProperties(list[i], newNode);   // sub element
            }
            return true;
        }

        // load whole tree
        public object Load(object obj, string filename)
        {
            // With mThrowErrors false, any failure returns obj, but properties set before the
            // failure stay set because loading writes into obj in place.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // Whitespace is kept so that the document text keeps the file's line breaks, which
                // GetNodePosition counts for error positions.
                doc.PreserveWhitespace = true;
                doc.Load(filename);
                if (obj is IList)
                {
                    // LoadIList builds a new list of obj's type instead of filling obj; if it
                    // yields null, the untouched obj is returned.
                    object loaded = LoadIList(obj.GetType(), doc.DocumentElement);
                    return loaded != null ? loaded : obj;
                }
                else
                    return LoadProperties(obj.GetType(), obj, doc.DocumentElement);
            }
            catch
            {
                if (mThrowErrors)
                    throw;
                else
                    return obj;
            }
        }

        // load properties of object
        private object LoadProperties(Type type, object obj, XmlNode node)
        {
            // When throwing, a child element with no public property of that name, such as a
            // renamed property in an older file, raises an XmlException; otherwise such elements
            // are ignored.
            if (mThrowErrors)
            { 
                // check invalid XML elements
                foreach (XmlNode elem in node.SelectNodes("*"))
                    if (type.GetProperty(elem.Name, MemberFlags) == null)
                        throw GetXmlException("Invalid XML element:", elem, false);

            }
            PropertyInfo[] props = type.GetProperties(MemberFlags);
            if (props.Length == 0)
                return null;
            // Missing objects are created with the parameterless constructor; if that fails, null
            // is returned, and the caller leaves its property unchanged or, in LoadIList, drops
            // the whole list.
            if (obj == null)
            {
                try
                {
                    obj = Activator.CreateInstance(type);
                }
                catch
                {
                    return null;
                }
            }
            object prim;
            foreach (PropertyInfo prop in props)
                if (!Attribute.IsDefined(prop, typeof(ExcludeFromStorageAttribute)) && prop.CanWrite &&
                    // exclude parameterized properties
                    prop.GetGetMethod().GetParameters().Length <= 0)
                {
                    Type propType = prop.PropertyType;
                    // The current value is reused so that nested objects are filled in place,
                    // keeping their values for elements absent from the file.
                    object oldProp = prop.GetValue(obj, null);
                    // If the owner's own text parses as this property's type, it is set and the
                    // object is returned at once, matching the break in SaveProperties; otherwise
                    // the property is looked up as a child element like the others.
                    if (Attribute.IsDefined(prop, typeof(ShortStorageTargetAttribute)))
                    {
                        // load short storage property from text of the node
                        prim = LoadPrimitive(propType, node);
                        if (prim != null)
                        {
                            prop.SetValue(obj, prim, null);
                            return obj;
                        }
                    }
                    // The first child element named after the property is used; if there is none,
                    // the property stays as it is.
                    XmlNode propNode = node[prop.Name];     // property name used as element name
                    if (propNode != null)
                    {
                        // non-inherited type stored as "type" attribute
                        XmlNode typeNode = propNode.Attributes.GetNamedItem("type");
                        if (typeNode != null)
                        {
                            propType = SearchType(typeNode.InnerText, propType,
                                typeNode);
                            // A kept object whose class differs from the stored type is dropped,
                            // so LoadProperties creates a fresh instance of the stored type.
                            if (oldProp != null && !propType.IsInstanceOfType(oldProp))
                                oldProp = null;
                        }
                        prim = LoadPrimitive(propType, propNode);
                        if (prim == null)
                            prim = LoadIList(propType, propNode);
                        if (prim == null)
                            prim = LoadProperties(propType, oldProp, propNode);
                        if (prim != null)
                            prop.SetValue(obj, prim, null);
                    }
                }
            return obj;
        }

        // load primitive property from contained text
        private object LoadPrimitive(Type type, XmlNode node)
        {
            // Any type not listed returns null, which callers take as "not a text value" before
            // moving on to the list and object steps; a failed parse also returns null unless
            // mThrowErrors is set.
            try
            {
                if (type == typeof(bool))
                    return bool.Parse(node.InnerText);
                if (type == typeof(byte))
                    return byte.Parse(node.InnerText, Culture);
                if (type == typeof(sbyte))
                    return sbyte.Parse(node.InnerText, Culture);
                if (type == typeof(short))
                    return short.Parse(node.InnerText, Culture);
                if (type == typeof(ushort))
                    return ushort.Parse(node.InnerText, Culture);
                if (type == typeof(int))
                    return int.Parse(node.InnerText, Culture);
                if (type == typeof(uint))
                    return uint.Parse(node.InnerText, Culture);
                if (type == typeof(long))
                    return long.Parse(node.InnerText, Culture);
                if (type == typeof(ulong))
                    return ulong.Parse(node.InnerText, Culture);
                if (type == typeof(char))
                    return char.Parse(node.InnerText);
                if (type == typeof(double))
                    return double.Parse(node.InnerText, Culture);
                if (type == typeof(float))
                    return float.Parse(node.InnerText, Culture);
                if (type == typeof(string))
                    return node.InnerText;
                if (type == typeof(DateTime))
                    return DateTime.Parse(node.InnerText, DateTimeCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                if (type.IsEnum)
                    return Enum.Parse(type, node.InnerText, true);
            }
            catch (Exception)
            {
                if (mThrowErrors)
                    throw GetXmlException("Invalid XML element contents:", node, true);
            }
            return null;
        }

        // load list from nodes
        private IList LoadIList(Type type, XmlNode node)
        {
            // Types without IList, string among them, return null so the caller goes on to
            // LoadProperties.
            if (type.GetInterface("System.Collections.IList") == null)
                return null;
            IList list;
            Type elemType;
            if (type.IsArray)
            {
                elemType = type.GetElementType();
                // An array is sized up front by its child element count, which matches the saved
                // non-null items.
                list = Array.CreateInstance(elemType, node.SelectNodes("*").Count);
            }
            else
            {
                // Other lists need a public parameterless constructor; if it throws, the exception
                // reaches the catch in Load.
                list = (IList)Activator.CreateInstance(type);
                Type[] typeArgs = type.GetGenericArguments();
                elemType = typeArgs.Length == 0 ? typeof(object) : typeArgs[0];
            }
            int i = 0;
            foreach (XmlNode child in node.SelectNodes("*"))
            {
                // Each child's element name is resolved as a type, so <Int32> in a List<int>
                // resolves to System.Int32.
                Type childType = SearchType(child.Name, elemType, child);
                object obj = LoadPrimitive(childType, child);
                if (obj == null)
                    obj = LoadIList(childType, child);
                if (obj == null)
                    obj = LoadProperties(childType, null, child);
                // One unreadable child makes the whole list null, so the owning property keeps its
                // old value instead of getting a partial list.
                if (obj == null)
                    return null;
                if (type.IsArray)
                    list[i++] = obj;
                else
                    list.Add(obj);
            }
            return list;
        }

        // helper method, searches all loaded assemblies
        private Type SearchType(string name, Type baseType, XmlNode node)
        {
            // take class namespace if child namespace is supressed in writing
            if (name.IndexOf('.') == -1)
                name = baseType.Namespace + "." + name;
            // A short name such as "Circle" with the expected type App.Shapes.Shape has become
            // "App.Shapes.Circle"; each loaded assembly is asked in turn, so a type whose assembly
            // is not loaded yet is not found.
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = a.GetType(name);
                // The type must be assignable to the expected type, so an element name cannot
                // bring in an unrelated type. Where object is expected, that holds for every type,
                // so only the text values SavePrimitive writes are taken there.
                if (type != null && baseType.IsAssignableFrom(type) && (baseType != typeof(object) ||
                    type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)))
                    return type;
            }
            // When nothing matches and errors are off, the expected type is returned and the
            // element is read as that type.
            if (mThrowErrors)
                throw GetXmlException("Invalid XML element:", node, false);
            else
                return baseType;
        }

        /// <summary>
        /// Swaps the node's contents for a marker character, splits the document XML up to the
        /// marker into lines, and takes their count as the line; with a last line of "
        /// &lt;Width&gt;", position is 10 for contents and 4 for the element.
        /// </summary>
        private int GetNodePosition(XmlNode node, bool contents,
            out int line, out int position)
        {
            // hack to set position (insert temp. text)
            string innerXml = node.InnerXml;
            // The first occurrence of the marker is taken, so it must not already appear earlier
            // in the document.
            node.InnerXml = "\uFEFE";

            string xmlUntilPos = node.OwnerDocument.InnerXml;
            xmlUntilPos = xmlUntilPos.Remove(xmlUntilPos.IndexOf('\uFEFE'));
            string[] lines = xmlUntilPos.Split('\n');
            line = lines.Length;
            position = contents ? lines[line - 1].Length + 1 : lines[line - 1].IndexOf(node.Name) + 1;

            node.InnerXml = innerXml;
            return line;
        }

        // create XmlException exception for invalid nodes
        private XmlException GetXmlException(string message, XmlNode node, bool contents)
        {
            int line;
            int position;
            GetNodePosition(node, contents, out line, out position);

            // The message adds the first line of the node's markup and the file name from the
            // document's BaseURI, which Load set by reading from a file.
            message = message + "\n\n" + node.OuterXml.Split('\n')[0];
            message = message + "\n\nin " + System.IO.Path.GetFileName(node.OwnerDocument.BaseURI) + ",";
            return new XmlException(message, null, line, position);
        }
    }
}
