// Stand-in of the CMS host's SDK: icons, add-in attributes, parameter editors and the request context,
// with only the members that the adapters call. The host (the example or a test) sets Context.Current.
using System;
using System.Reflection;

namespace Norrovia.Core.UI.Icons
{
    public enum KnownIcon { SocialGooglePlus, Facebook }
}

namespace Norrovia.Extensibility.AddIns
{
    public class AddInNameAttribute : Attribute { public AddInNameAttribute(string name) { } }

    public class AddInDescriptionAttribute : Attribute { public AddInDescriptionAttribute(string description) { } }

    public class AddInActiveAttribute : Attribute { public AddInActiveAttribute(bool active) { } }

    public class AddInLabelAttribute : Attribute { public AddInLabelAttribute(string label) { } }

    public class AddInParameterEditorAttribute : Attribute { public AddInParameterEditorAttribute(Type editor, string options) { } }

    public class AddInParameterAttribute : Attribute
    {
        public AddInParameterAttribute(string name) { Name = name; }

        public string Name { get; }
    }

    public static class AddInManager
    {
        public static string GetAddInParameterName(PropertyInfo property)
        {
            return property.GetCustomAttribute<AddInParameterAttribute>().Name;
        }
    }
}

namespace Norrovia.Extensibility.Editors
{
    public class TextParameterEditor { }

    public class HiddenParameterEditor { }

    public class YesNoParameterEditor { }
}

namespace Norrovia
{
    public class Context
    {
        public Context(Uri url) { Request = new Request { Url = url }; }

        public static Context Current { get; set; }

        public Request Request { get; }
    }

    public class Request
    {
        public Uri Url { get; set; }
    }
}
