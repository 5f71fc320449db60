// Stand-in for the LightSwitch designer's screen storage API, which no package registry serves:
// content items, screen properties and methods, and expressions, as the stand-in host records them.
using Microsoft.LightSwitch.Model;
using System.Collections.Generic;

namespace Microsoft.LightSwitch.Model.Storage
{
    public enum ContentItemKind
    {
        Group,
        Command,
        Value
    }

    /// <summary>One node of a screen's content tree.</summary>
    public class ContentItem
    {
        public string Name { get; set; }

        public ContentItemKind Kind { get; set; }

        /// <summary>The control that shows the item, such as "Microsoft.LightSwitch.MobileWeb:List".</summary>
        public string View { get; set; }

        public string DisplayName { get; set; }

        /// <summary>The screen property the item shows, where it is bound to one.</summary>
        public ScreenPropertyBase BoundProperty { get; set; }

        /// <summary>The expression the item shows, and its data type, where it is bound to one.</summary>
        public ChainExpression ValueExpression { get; set; }

        public IDataType DataType { get; set; }

        public IList<ContentItem> ChildItems { get; } = new List<ContentItem>();

        /// <summary>Control property values by property name, such as CompactMargins.</summary>
        public IDictionary<string, string> ControlPropertyValues { get; } = new Dictionary<string, string>();

        /// <summary>Control property expressions by property name, such as Tap.</summary>
        public IDictionary<string, ScreenExpressionTree> ControlPropertyExpressionTrees { get; } = new Dictionary<string, ScreenExpressionTree>();
    }

    public class ScreenPropertyBase
    {
        public string Name { get; set; }
    }

    /// <summary>A screen property holding one value, such as an entity or a query parameter.</summary>
    public class ScreenProperty : ScreenPropertyBase
    {
        public IDataType DataType { get; set; }
    }

    public class ScreenCollectionProperty : ScreenPropertyBase
    {
        /// <summary>The name of the property's collection type, a global <see cref="ISequenceType"/>.</summary>
        public string PropertyType { get; set; }
    }

    public class ScreenMethod
    {
        public string Name { get; set; }

        /// <summary>Names the method; call expressions refer to it.</summary>
        public string Id { get; set; }
    }

    public abstract class ScreenExpression
    {
    }

    public class CallExpression : ScreenExpression
    {
        public string MethodId { get; set; }

        public override string ToString() => MethodId + "()";
    }

    public class MemberExpression : ScreenExpression
    {
        public string Member { get; set; }

        public override string ToString() => Member;
    }

    public class ChainExpression : ScreenExpression
    {
        public ScreenExpression Expression { get; set; }

        public override string ToString() => Expression.ToString();
    }

    public class ScreenExpressionTree
    {
        public ScreenExpression Body { get; set; }
    }
}
