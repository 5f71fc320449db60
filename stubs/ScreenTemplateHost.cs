// Stand-in for the LightSwitch screen designer's host, which no package registry serves: it hands a
// template the screen's data sources and records the screen that Generate builds, so it can be
// printed and checked. It is not the designer: nothing is drawn, saved or compiled.
using Microsoft.LightSwitch.Designers.ScreenTemplates.Model;
using Microsoft.LightSwitch.Model;
using Microsoft.LightSwitch.Model.Storage;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ScreenDesignerStandIn
{
    public class ScreenTemplateHost : IScreenTemplateHost
    {
        private readonly IModule module;
        private readonly StringBuilder codeBehind = new StringBuilder();

        /// <summary>The designer's part: the screen's name, its model, and the data sources the user chose.</summary>
        public ScreenTemplateHost(string screenName, IModule module, ScreenPropertyBase primaryDataSource,
            IEnumerable<ScreenCollectionProperty> childCollections, IEnumerable<ScreenPropertyBase> parameters)
        {
            this.module = module;
            ScreenName = screenName;
            PrimaryDataSourceProperty = primaryDataSource;
            ChildCollectionProperties = childCollections.ToList<ScreenPropertyBase>();
            PrimaryDataSourceParameterProperties = parameters.ToList();
            ScreenProperties = new[] { primaryDataSource }.Where(p => p != null)
                .Concat(ChildCollectionProperties).Concat(PrimaryDataSourceParameterProperties).ToList();
        }

        public string ScreenName { get; }

        public ContentItem ScreenTabPagesContentItem { get; } = new ContentItem { Name = "Tabs", Kind = ContentItemKind.Group };

        public ContentItem ScreenDialogPagesContentItem { get; } = new ContentItem { Name = "Popups", Kind = ContentItemKind.Group };

        public ScreenPropertyBase PrimaryDataSourceProperty { get; }

        public IList<ScreenPropertyBase> ChildCollectionProperties { get; }

        public IEnumerable<ScreenPropertyBase> PrimaryDataSourceParameterProperties { get; }

        public IList<ScreenPropertyBase> ScreenProperties { get; }

        public IList<ScreenMethod> ScreenMethods { get; } = new List<ScreenMethod>();

        /// <summary>The screen's JavaScript, in the order the template added it.</summary>
        public string ScreenCodeBehind => codeBehind.ToString();

        public ContentItem AddContentItem(ContentItem parent, string name, ContentItemKind kind)
        {
            var item = new ContentItem { Name = name, Kind = kind };
            parent.ChildItems.Add(item);
            return item;
        }

        public ContentItem AddContentItem(ContentItem parent, string name, ScreenPropertyBase screenProperty)
        {
            var item = AddContentItem(parent, name, ContentItemKind.Value);
            item.BoundProperty = screenProperty;
            return item;
        }

        public ContentItem AddContentItem(ContentItem parent, string name, ContentItemKind kind, ChainExpression valueExpression, IDataType dataType)
        {
            var item = AddContentItem(parent, name, kind);
            item.ValueExpression = valueExpression;
            item.DataType = dataType;
            return item;
        }

        /// <summary>Adds a field item for each property of the bound entity. The stand-in does not model the two options.</summary>
        public void ExpandContentItem(ContentItem contentItem, bool expandNavigationProperties, bool readOnly)
        {
            var entityType = (IEntityType)((ScreenProperty)contentItem.BoundProperty).DataType;
            foreach (var property in entityType.Properties)
            {
                var member = CreateMemberExpression(entityType.Name + "/Properties[" + property.Name + "]");
                AddContentItem(contentItem, property.Name, ContentItemKind.Value, CreateChainExpression(member), property.PropertyType);
            }
        }

        public void SetDisplayName(ContentItem contentItem, string displayName) => contentItem.DisplayName = displayName;

        public void SetControlPropertyValue(ContentItem contentItem, string controlId, string propertyName, string value)
            => contentItem.ControlPropertyValues[propertyName] = value;

        public void SetControlPropertyExpressionTree(ContentItem contentItem, string controlId, string propertyName, ScreenExpressionTree expressionTree)
            => contentItem.ControlPropertyExpressionTrees[propertyName] = expressionTree;

        public T FindGlobalModelItem<T>(string name) where T : class
            => module.GlobalItems.Where(item => item.Name == name).OfType<T>().SingleOrDefault();

        /// <summary>Adds a screen property under the name asked for, or under that name and a number where it is taken.</summary>
        public ScreenPropertyBase AddScreenProperty(IDataType dataType, string name)
        {
            var uniqueName = name;
            for (var i = 1; ScreenProperties.Any(p => p.Name == uniqueName); i++)
            {
                uniqueName = name + i;
            }
            var property = new ScreenProperty { Name = uniqueName, DataType = dataType };
            ScreenProperties.Add(property);
            return property;
        }

        public ScreenMethod AddScreenMethod(string name)
        {
            var method = new ScreenMethod { Name = name, Id = ScreenName + "/Methods[" + name + "]" };
            ScreenMethods.Add(method);
            return method;
        }

        public CallExpression CreateCallExpression(string methodId) => new CallExpression { MethodId = methodId };

        public MemberExpression CreateMemberExpression(string member) => new MemberExpression { Member = member };

        public ChainExpression CreateChainExpression(ScreenExpression expression) => new ChainExpression { Expression = expression };

        public void AddScreenCodeBehind(string code) => codeBehind.Append(code);

        /// <summary>The content tree under both roots, one line an item, indented by depth.</summary>
        public string DescribeContentTree()
        {
            var text = new StringBuilder();
            Describe(ScreenTabPagesContentItem, 0, text);
            Describe(ScreenDialogPagesContentItem, 0, text);
            return text.ToString();
        }

        private static void Describe(ContentItem item, int depth, StringBuilder text)
        {
            text.Append(new string(' ', depth * 2)).Append(item.Name).Append(" (").Append(item.Kind);
            if (item.View != null)
            {
                text.Append(", ").Append(item.View);
            }
            text.Append(')');
            if (item.DisplayName != null)
            {
                text.Append(" \"").Append(item.DisplayName).Append('"');
            }
            if (item.BoundProperty != null)
            {
                text.Append(" bound to ").Append(item.BoundProperty.Name);
            }
            if (item.ValueExpression != null)
            {
                text.Append(" = ").Append(item.ValueExpression).Append(" : ").Append(item.DataType?.Name);
            }
            foreach (var value in item.ControlPropertyValues)
            {
                text.Append(' ').Append(value.Key).Append('=').Append(value.Value);
            }
            foreach (var tree in item.ControlPropertyExpressionTrees)
            {
                text.Append(' ').Append(tree.Key).Append(" -> ").Append(tree.Value.Body);
            }
            text.AppendLine();
            foreach (var child in item.ChildItems)
            {
                Describe(child, depth + 1, text);
            }
        }
    }
}
