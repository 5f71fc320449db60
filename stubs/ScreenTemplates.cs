// Stand-in for the LightSwitch screen designer's template API, which no package registry serves.
// It holds only what the template in src/ uses; the designer itself is not rebuilt here.
using Microsoft.LightSwitch.Model;
using Microsoft.LightSwitch.Model.Storage;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Microsoft.LightSwitch.Designers.ScreenTemplates.Model
{
    /// <summary>Exported through MEF; the designer asks it for a template.</summary>
    public interface IScreenTemplateFactory
    {
        IScreenTemplate CreateScreenTemplate();
    }

    /// <summary>Lays out a screen through the host the designer hands in.</summary>
    public interface IScreenTemplate
    {
        void Generate(IScreenTemplateHost host);
    }

    /// <summary>What the designer shows when it lists a template.</summary>
    public interface IScreenTemplateMetadata
    {
        string Description { get; }
        string DisplayName { get; }
        Uri PreviewImage { get; }
        RootDataSourceType RootDataSource { get; }
        string ScreenNameFormat { get; }
        Uri SmallIcon { get; }
        bool SupportsChildCollections { get; }
        string TemplateName { get; }
    }

    /// <summary>The kinds of root data source a template accepts.</summary>
    [Flags]
    public enum RootDataSourceType
    {
        Collection = 1,
        ScalarEntity = 2
    }

    /// <summary>Whether a template is offered for new screens, for editing screens, or both.</summary>
    [Flags]
    public enum ScreenEditMode
    {
        New = 1,
        Edit = 2,
        Both = New | Edit
    }

    /// <summary>MEF metadata of a template factory's export: the template id and its edit modes.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TemplateAttribute : Attribute
    {
        public TemplateAttribute(string templateId, ScreenEditMode screenEditMode)
        {
            TemplateId = templateId;
            ScreenEditMode = screenEditMode;
        }

        public string TemplateId { get; }

        public ScreenEditMode ScreenEditMode { get; }
    }

    /// <summary>What the designer offers a template while <see cref="IScreenTemplate.Generate"/> runs.</summary>
    public interface IScreenTemplateHost
    {
        string ScreenName { get; }
        ContentItem ScreenTabPagesContentItem { get; }
        ContentItem ScreenDialogPagesContentItem { get; }
        ScreenPropertyBase PrimaryDataSourceProperty { get; }
        IList<ScreenPropertyBase> ChildCollectionProperties { get; }
        IEnumerable<ScreenPropertyBase> PrimaryDataSourceParameterProperties { get; }

        ContentItem AddContentItem(ContentItem parent, string name, ContentItemKind kind);
        ContentItem AddContentItem(ContentItem parent, string name, ScreenPropertyBase screenProperty);
        ContentItem AddContentItem(ContentItem parent, string name, ContentItemKind kind, ChainExpression valueExpression, IDataType dataType);
        void ExpandContentItem(ContentItem contentItem, bool expandNavigationProperties, bool readOnly);
        void SetDisplayName(ContentItem contentItem, string displayName);
        void SetControlPropertyValue(ContentItem contentItem, string controlId, string propertyName, string value);
        void SetControlPropertyExpressionTree(ContentItem contentItem, string controlId, string propertyName, ScreenExpressionTree expressionTree);

        T FindGlobalModelItem<T>(string name) where T : class;
        ScreenPropertyBase AddScreenProperty(IDataType dataType, string name);
        ScreenMethod AddScreenMethod(string name);
        CallExpression CreateCallExpression(string methodId);
        MemberExpression CreateMemberExpression(string member);
        ChainExpression CreateChainExpression(ScreenExpression expression);
        void AddScreenCodeBehind(string code);
    }
}

namespace Microsoft.LightSwitch.DesignTime
{
    /// <summary>MEF metadata of a template factory's export: the client platform it builds screens for.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TargetPlatformAttribute : Attribute
    {
        public TargetPlatformAttribute(string targetPlatform)
        {
            TargetPlatform = targetPlatform;
        }

        public string TargetPlatform { get; }
    }
}
