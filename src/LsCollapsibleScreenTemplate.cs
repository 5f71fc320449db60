using Microsoft.LightSwitch.Designers.ScreenTemplates.Model;
using Microsoft.LightSwitch.Model;
using Microsoft.LightSwitch.Model.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LsCollapsibleList.ScreenTemplates
{
    /// <summary>
    /// Design-time template that builds a mobile screen listing parent records as collapsible
    /// sections. Each section loads its child records, and popups add, edit, delete and save both
    /// kinds of record. It also supplies the metadata the screen designer shows for the template.
    /// </summary>
    internal class LsCollapsibleScreenTemplate : IScreenTemplate, IScreenTemplateMetadata
 {
        /// <summary>
        /// TemplateName returns this value, so the designer identifies the template by this string.
        /// </summary>
        internal const string TemplateId = "LsCollapsibleList:LsCollapsibleScreenTemplate";

        #region IScreenTemplate Members

        // This is Method is used to generate the screen
        public void Generate(IScreenTemplateHost host)
        {
            //Create ContentItem
            ContentItem myGroup = host.AddContentItem(host.ScreenTabPagesContentItem, "Group", ContentItemKind.Group);
            // The sections need a collection as screen info; a single entity root gets the group alone
            // Get the screen PrimaryDataSourceProperty that this screen will be based off of
            if (host.PrimaryDataSourceProperty is ScreenCollectionProperty primaryDataSourceProperty)
            {
                // Element type of the primary collection. Its Name becomes the parent popup name,
                // a screen property name and the {4} placeholder in every generated script.
                var collectionDataType = host.FindGlobalModelItem<ISequenceType>(primaryDataSourceProperty.PropertyType).ElementType;

                // The same element type read as an entity type, which is needed to reach its
                // Properties and its Module. The "as" cast yields null when the element is not an
                // entity type.
                IEntityType collectionEntityType = collectionDataType as IEntityType;

                // Get a handle to our table/view
                var entitySetName = ((IGlobalItem)collectionEntityType).Module.GlobalItems
                    .OfType<IEntityContainerDefinition>()
                    .SelectMany(entityContainer => entityContainer.EntitySets)
                    .Single(ds => ds.EntityType == collectionEntityType).Name;


                // These stay null or empty unless at least one child collection is chosen. Every
                // step that reads them sits inside the same Count > 0 check.
                IDataType relatedDataType = null;
                string childEntitySetName = "";
                string childScreenPropertyName = "";
                // Get the dataclass to be used as a relationship in the screen object
                // Will be used only to filter the related data
                if (host.ChildCollectionProperties.Count > 0)
                {
                    // Only the first selected child collection is used. Any further child
                    // collections are ignored.
                    var childCollectionProperty = (ScreenCollectionProperty)host.ChildCollectionProperties[0];
                    // Single throws unless exactly one entity set across the module's containers
                    // holds this type. The parent lookup above follows the same rule.
                    relatedDataType = host.FindGlobalModelItem<ISequenceType>(childCollectionProperty.PropertyType).ElementType;

                    // Get a handle to our table/view
                    // Note this should only be one of the "related" classes
                    childEntitySetName = ((IGlobalItem)relatedDataType).Module.GlobalItems
                        .OfType<IEntityContainerDefinition>()
                        .SelectMany(entityContainer => entityContainer.EntitySets)
                        .Single(ds => ds.EntityType == relatedDataType).Name;
                }

                // Each query parameter of the primary source gets its own content item in the top
                // group, ahead of the list, so the user can enter it on the screen.
                if (null != host.PrimaryDataSourceParameterProperties)
                {
                    // The loop adds one item per parameter. Nothing is added when the set is
                    // empty.
                    foreach (var parameterProperty in host.PrimaryDataSourceParameterProperties)
                    {
                        // The call only places the parameter on the screen.
                        host.AddContentItem(myGroup, parameterProperty.Name , parameterProperty);
                    }
                }


                /****** ADD "ADD MAIN" BUTTON ********/
                if (host.ChildCollectionProperties.Count > 0)
                {
                    // Add a "ADD" button which creates a new data item 
                    // tnd forces the edit dialog to be shown
                    ScreenMethod AddDataMain = host.AddScreenMethod("AddMainData");
                    // Create a call expression for the AddData method
                    var callExpressionAddMain = host.CreateCallExpression(AddDataMain.Id);
                    // Create a Chain expression for the call expression
                    var chainExpressionAddMain = host.CreateChainExpression(callExpressionAddMain);
                    // Create an expression tree using the chain expression
                    ScreenExpressionTree expressionTreeMain = new ScreenExpressionTree { Body = chainExpressionAddMain };
                    // The method name "AddMainData" must match the generated AddMainData_execute
                    // function below, or the Tap has no handler at runtime. The same pairing holds
                    // for every command added in this method.
                    ContentItem addDataButtonMain = host.AddContentItem(myGroup, "AddMainData", ContentItemKind.Command);
                    // Sets the caption the user sees on the button. The method name stays
                    // "AddMainData".
                    host.SetDisplayName(addDataButtonMain, "Add");
                    //Set the Tap event on the button to the above expression tree
                    host.SetControlPropertyExpressionTree(addDataButtonMain,
                        "Microsoft.LightSwitch.MobileWeb:RootControl",
                        "Tap", expressionTreeMain);
                }

                // The primary collection is bound here and shown as a list. Each row of that list
                // is a parent section.
                ContentItem parentList = host.AddContentItem(
                    myGroup, collectionDataType.Name, host.PrimaryDataSourceProperty);
                // The List view is what produces one ParentRowsLayout per parent row. The
                // generated ParentRowsLayout_postRender hooks that group by its name.
                parentList.View = "Microsoft.LightSwitch.MobileWeb:List";

                // This group is the container for BOTH collections
                ContentItem parentRowsGroup = host.AddContentItem(parentList, "ParentRowsLayout", ContentItemKind.Group);

                // Only do this is we have Child collections to display
                if (host.ChildCollectionProperties.Count > 0)
                {
                    // Screen property for a single parent entity. The parent popup binds to it,
                    // and AddMainData, EditMainData and DeleteDataMain read and write it through
                    // screen.{4}.
                    ScreenPropertyBase parentScreenProperty = host.AddScreenProperty(collectionDataType, collectionDataType.Name);
                    
                    // Screen property for a single child entity. Its actual name is kept because
                    // the host may adjust it, and the script refers to it as {6}.
                    ScreenPropertyBase childScreenProperty = host.AddScreenProperty(relatedDataType, relatedDataType.Name);
                    childScreenPropertyName = childScreenProperty.Name;

                    // The Edit and Add buttons of each section sit side by side in this columns
                    // group.
                    ContentItem childColumnsGroup= host.AddContentItem(parentRowsGroup, "ChildColumsLayout", ContentItemKind.Group);
                    childColumnsGroup.View = "Microsoft.LightSwitch.MobileWeb:ColumnsLayout";

                    // The value is passed as the string "false", not as a bool.
                    host.SetControlPropertyValue(childColumnsGroup, "Microsoft.LightSwitch.MobileWeb:RootGroup", "CompactMargins", "false");


                    /****** ADD "EDIT MAIN" BUTTON ********/
                    if (host.ChildCollectionProperties.Count > 0)
                    {

                        // Add a "EDIT" button which forces the edit dialog to be shown
                        ScreenMethod EditDataMain = host.AddScreenMethod("EditMainData");
                        // Create a call expression for the EditMainData method
                        var callExpressionEditMain = host.CreateCallExpression(EditDataMain.Id);
                        // Create a Chain expression for the call expression
                        var chainExpressionEditMain = host.CreateChainExpression(callExpressionEditMain);
                        // Create an expression tree using the chain expression
                        ScreenExpressionTree expressionTreeEditMain = new ScreenExpressionTree { Body = chainExpressionEditMain };
                        // Edit is placed inside each parent row, so tapping it also selects that
                        // row. EditMainData_execute then reads screen.{2}.selectedItem.
                        ContentItem editDataButtonMain = host.AddContentItem(childColumnsGroup, "EditMainData", ContentItemKind.Command);
                        host.SetDisplayName(editDataButtonMain, "Edit");
                        //Set the Tap event on the button to the above expression tree
                        host.SetControlPropertyExpressionTree(editDataButtonMain,
                            "Microsoft.LightSwitch.MobileWeb:RootControl",
                            "Tap", expressionTreeEditMain);
                    }


                    /****** ADD "ADD" BUTTON ********/
                    if( host.ChildCollectionProperties.Count > 0)
                     {
                        // Add a "ADD" button which creates a new data item 
                        // tnd forces the edit dialog to be shown
                        ScreenMethod AddData = host.AddScreenMethod("AddData");
                        // Create a call expression for the AddData method
                        var callExpression = host.CreateCallExpression(AddData.Id);
                        // Create a Chain expression for the call expression
                        var chainExpression = host.CreateChainExpression(callExpression);
                        // Create an expression tree using the chain expression
                        ScreenExpressionTree expressionTree = new ScreenExpressionTree { Body = chainExpression };
                        // This Add is also per row. AddData_execute uses the row's selected parent
                        // as the owner of the new child.
                        ContentItem addDataButton = host.AddContentItem(childColumnsGroup, "AddData", ContentItemKind.Command);
                        host.SetDisplayName(addDataButton, "Add");
                        //Set the Tap event on the button to the above expression tree
                        host.SetControlPropertyExpressionTree(addDataButton, 
                            "Microsoft.LightSwitch.MobileWeb:RootControl", 
                            "Tap", expressionTree );
                    }

                    // Holds the NestedElements value. Its custom render fills it with the
                    // section's children.
                    ContentItem childRowsGroup= host.AddContentItem(parentRowsGroup, "ChildRowsLayout", ContentItemKind.Group);
                    childRowsGroup.View = "Microsoft.LightSwitch.MobileWeb:RowsLayout";

                    // Check that we have an Id for collectionEntityType
                    // to use for the query
                    var idProperty = (from p in collectionEntityType.Properties
                              where p.Name.ToLower() == "id"
                              select p).FirstOrDefault();

                    // This guard covers only the NestedElements item. The script below is
                    // generated either way.
                    if (idProperty != null)
                    {
                        // Binds the value to the parent's Id. At runtime, NestedElements_render
                        // receives that Id as contentItem.value.
                        var parentIdExpression = host.CreateChainExpression(host.CreateMemberExpression(
                            collectionEntityType.Name + "/Properties[Id]"));

                        // The name "NestedElements" must match the generated NestedElements_render
                        // function.
                        ContentItem nestedElementsItem = host.AddContentItem(childRowsGroup,
                            "NestedElements", // This is the name of the value that gets passed
                            ContentItemKind.Value,
                            parentIdExpression,
                            idProperty.PropertyType );

                        // A custom control view is needed so that the _render function, rather
                        // than a default control, draws the value.
                        nestedElementsItem.View = "Microsoft.LightSwitch.MobileWeb:ValueCustomControl";
                    }

                    
                    // Popup used to edit the main entity
                    ContentItem myDetailPopUpDialog = host.AddContentItem(
                        host.ScreenDialogPagesContentItem, collectionDataType.Name + "Popup", ContentItemKind.Group);

                    // Column group of the parent popup's buttons. Save, Delete and Cancel are
                    // added into it in that order.
                    ContentItem popUpDetailButtonsPopUp = host.AddContentItem(
                        myDetailPopUpDialog, parentScreenProperty.Name + " buttons", ContentItemKind.Group);
                    popUpDetailButtonsPopUp.View = "Microsoft.LightSwitch.MobileWeb:ColumnsLayout";

                    /****** ADD "SAVE" BUTTON ********/
                    // Add the Save button for the Edit Popup
                    // Create a call expression for the SaveDataMain method
                    ScreenMethod saveDataMain = host.AddScreenMethod("SaveDataMain");
                    // SaveDataMain_execute calls SaveMainChanges, which reloads the whole parent
                    // list after saving.
                    var callExpressionSave = host.CreateCallExpression(saveDataMain.Id);
                    // Create a Chain expression for the call expression
                    var chainExpressionSave = host.CreateChainExpression(callExpressionSave);
                    // Create an expression tree using the chain expression
                    ScreenExpressionTree expressionTreeSaveMain = new ScreenExpressionTree { Body = chainExpressionSave };
                    ContentItem SaveButtonMain = host.AddContentItem(popUpDetailButtonsPopUp, "SaveDataMain", ContentItemKind.Command);
                    host.SetDisplayName(SaveButtonMain, "Save");
                    host.SetControlPropertyExpressionTree(SaveButtonMain,
                        "Microsoft.LightSwitch.MobileWeb:RootControl",
                        "Tap", expressionTreeSaveMain);

                    /****** ADD "DELETE" BUTTON ********/
                    // Add the Delete button for the Edit Popup
                    // Create a call expression for the DeleteDataMain method
                    ScreenMethod deleteDataMain = host.AddScreenMethod("DeleteDataMain");
                    // DeleteDataMain marks screen.{4} as deleted and then saves immediately, with
                    // no confirmation step.
                    var callExpressionDelete = host.CreateCallExpression(deleteDataMain.Id);
                    // Create a Chain expression for the call expression
                    var chainExpressionDelete = host.CreateChainExpression(callExpressionDelete);
                    // Create an expression tree using the chain expression
                    ScreenExpressionTree expressionTreeDeleteMain = new ScreenExpressionTree { Body = chainExpressionDelete };
                    ContentItem deleteButtonMain = host.AddContentItem(popUpDetailButtonsPopUp, "DeleteDataMain", ContentItemKind.Command);
                    host.SetDisplayName(deleteButtonMain, "Delete");
                    host.SetControlPropertyExpressionTree(deleteButtonMain,
                        "Microsoft.LightSwitch.MobileWeb:RootControl",
                        "Tap", expressionTreeDeleteMain);

                    /****** ADD "CANCEL" BUTTON ********/
                    // Create a call expression for the CancelData method
                    ScreenMethod cancelData = host.AddScreenMethod("CancelData");
                    // CancelData discards every pending change in the data workspace, not only the
                    // popup's entity.
                    var callExpressionCancel = host.CreateCallExpression(cancelData.Id);
                    // Create a Chain expression for the call expression
                    var chainExpressionCancel = host.CreateChainExpression(callExpressionCancel);
                    // Create an expression tree using the chain expression
                    ScreenExpressionTree expressionTreeCancelMain = new ScreenExpressionTree { Body = chainExpressionCancel };
                    // The same "CancelData" method serves both popups. Only one screen method is
                    // created for it.
                    ContentItem CancelButtonMain = host.AddContentItem(popUpDetailButtonsPopUp, "CancelData", ContentItemKind.Command);
                    host.SetDisplayName(CancelButtonMain, "Cancel");
                    host.SetControlPropertyExpressionTree(CancelButtonMain,
                        "Microsoft.LightSwitch.MobileWeb:RootControl",
                        "Tap", expressionTreeCancelMain);

                    // Show the fields of the main entity on its popup
                    ContentItem mainDetails = host.AddContentItem(myDetailPopUpDialog, parentScreenProperty.Name, parentScreenProperty);
                    // Shows the parent's fields as rows beneath the popup buttons.
                    mainDetails.View = "Microsoft.LightSwitch.MobileWeb:RowsLayout";
                    // Expands the entity into its individual field items, so the popup shows
                    // editable fields rather than one summary value.
                    host.ExpandContentItem(mainDetails, false, false);

                    // Popup used to edit the related entity
                    ContentItem myRelatedPopUpDialog = host.AddContentItem(
                        host.ScreenDialogPagesContentItem, relatedDataType.Name + "Popup", ContentItemKind.Group);

                    // Column group of the child popup's buttons. The popup name {5}Popup must
                    // match the name passed to showPopup in the script.
                    ContentItem popUpRelatedButtonsPopUp = host.AddContentItem(
                        myRelatedPopUpDialog, childScreenProperty.Name + " buttons", ContentItemKind.Group);
                    popUpRelatedButtonsPopUp.View = "Microsoft.LightSwitch.MobileWeb:ColumnsLayout";

                    /****** ADD "SAVE" BUTTON ********/
                    // Create a call expression for the SaveData method
                    ScreenMethod saveData = host.AddScreenMethod("SaveData");
                    // SaveData_execute calls SaveChanges, which reloads every rendered section
                    // instead of the parent list.
                    var callExpressionSaveRelated = host.CreateCallExpression(saveData.Id);
                    // Create a Chain expression for the call expression
                    var chainExpressionSaveRelated = host.CreateChainExpression(callExpressionSaveRelated);
                    // Create an expression tree using the chain expression
                    ScreenExpressionTree expressionTreeSave = new ScreenExpressionTree { Body = chainExpressionSaveRelated };
                    ContentItem saveButton = host.AddContentItem(popUpRelatedButtonsPopUp, "SaveData", ContentItemKind.Command);
                    host.SetDisplayName(saveButton, "Save");
                    host.SetControlPropertyExpressionTree(saveButton,
                        "Microsoft.LightSwitch.MobileWeb:RootControl",
                        "Tap", expressionTreeSave);

                    /****** ADD "DELETE" BUTTON ********/
                    // Create a call expression for the DeleteData method
                    ScreenMethod deleteData = host.AddScreenMethod("DeleteData");
                    // DeleteData deletes the child most recently set in SelectedEntity, which the
                    // edit or add path assigns.
                    var callExpressionDeleteRelated = host.CreateCallExpression(deleteData.Id);
                    // Create a Chain expression for the call expression
                    var chainExpressionDeleteRelated = host.CreateChainExpression(callExpressionDeleteRelated);
                    // Create an expression tree using the chain expression
                    ScreenExpressionTree expressionTreeDelete = new ScreenExpressionTree { Body = chainExpressionDeleteRelated };
                    // Caption "Delete" for the child popup. The method is the separate DeleteData,
                    // not DeleteDataMain.
                    ContentItem deleteButton = host.AddContentItem(popUpRelatedButtonsPopUp, "DeleteData", ContentItemKind.Command);
                    host.SetDisplayName(deleteButton, "Delete");
                    host.SetControlPropertyExpressionTree(deleteButton,
                        "Microsoft.LightSwitch.MobileWeb:RootControl",
                        "Tap", expressionTreeDelete);

                    /****** ADD "CANCEL" BUTTON ********/
                    // Reuses the CancelData expression tree of the main popup
                    ContentItem cancelButton = host.AddContentItem(popUpRelatedButtonsPopUp, "CancelData", ContentItemKind.Command);
                    // Caption "Cancel" for the child popup.
                    host.SetDisplayName(cancelButton, "Cancel");
                    // Binds Tap to the shared Cancel expression tree.
                    host.SetControlPropertyExpressionTree(cancelButton,
                        "Microsoft.LightSwitch.MobileWeb:RootControl",
                        "Tap", expressionTreeCancelMain);

                    // Show the fields of the related entity on its popup
                    ContentItem relatedDetails = host.AddContentItem(myRelatedPopUpDialog, childScreenProperty.Name, childScreenProperty);
                    // Shows the child's fields as rows beneath the child popup buttons.
                    relatedDetails.View = "Microsoft.LightSwitch.MobileWeb:RowsLayout";
                    // Expands the child entity into individual field items, in the same way as the
                    // parent popup.
                    host.ExpandContentItem(relatedDetails, false, false);
                }

                // All of the code below will be added to the project automatically 
                // by the ScreenTemplateHost we just have to call AddScreenCodeBehind 
                // and pass them in
                if (host.ChildCollectionProperties.Count > 0)
                {
                    // Get ready to build a string
                    var builderMain = new StringBuilder();

                    // Create any variables which can be reused in our method
                    // Every appended piece starts with {0}, which is Environment.NewLine, so each
                    // script statement lands on its own line. Literal JavaScript braces are
                    // doubled because the text goes through string.Format.
                    builderMain.Append("{0}var _screen;");
                    builderMain.Append("{0}var groupCounter = 0;");
                    builderMain.Append("{0}var _element = new Array();");
                    // For an element type named Order, this becomes _intOrderId.
                    builderMain.Append("{0}var _int{4}Id = new Array();");
                    // Shared by the child edit, add and delete paths. It holds the child entity
                    // shown in the child popup.
                    builderMain.Append("{0}var SelectedEntity;");
                    builderMain.Append("{0}");
                    // Create the event function
                    builderMain.Append("{0}myapp.{1}.created = function (screen) {{");
                    // The cached screen lets the plain functions below, which get no screen
                    // argument, show and close popups.
                    builderMain.Append("{0}    // Cache screen");
                    builderMain.Append("{0}    _screen = screen;");
                    builderMain.Append("{0}    // Center Popups");
                    // jQuery .one runs this handler a single time, on the first popupcreate event
                    // that reaches window.
                    builderMain.Append("{0}    $(window).one('popupcreate', function (e) {{");
                    builderMain.Append("{0}        $(e.target).popup({{");
                    builderMain.Append("{0}            positionTo: 'window'");
                    builderMain.Append("{0}        }});");
                    builderMain.Append("{0}    }});");
                    builderMain.Append("{0}}};");

                    // Add our JavaScript code to the file
                    host.AddScreenCodeBehind(string.Format(builderMain.ToString(), 
                        Environment.NewLine, // {0}
                        host.ScreenName, // {1}
                        entitySetName, // {2}
                        childEntitySetName, // {3}
                        collectionDataType.Name, // {4}
                        relatedDataType.Name //{5}
                        ));

                    // Create the event function
                    builderMain.Clear();
                    // Runs once for each parent row rendered by the list. The section header text
                    // comes from the entity's summary property.
                    builderMain.Append("{0}myapp.{1}.ParentRowsLayout_postRender = function (element, contentItem) {{");
                    builderMain.Append("{0}    // Get Section Name");
                    builderMain.Append("{0}    // Get Summary Property");
                    builderMain.Append("{0}    var entityType = contentItem.value.details.entity.details.getModel();");
                    // Reads the model's ":@SummaryProperty" attribute. Its property name is the
                    // field shown as the section title.
                    builderMain.Append("{0}    var summaryAttribute = getAttributeForEntity_{1}(entityType, ':@SummaryProperty');");
                    builderMain.Append("{0}    var SummaryProperty = summaryAttribute.property.name;");
                    // Builds the property access from the name held in the model. For example,
                    // "Name" evaluates contentItem.value.Name.
                    builderMain.Append("{0}    var SectionName = eval('contentItem.value.' + SummaryProperty);");
                    builderMain.Append("{0}    // Get Section Id");
                    // Assumes the parent entity exposes an Id property, matching the binding made
                    // for NestedElements.
                    builderMain.Append("{0}    var intSectionId = contentItem.value.Id;");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}    // Wrap contents in a collapsible section");
                    // LastSectionOpened lives on myapp, so it outlasts this screen instance. It
                    // defaults to 0, which leaves every section collapsed unless one has the
                    // stored Id. Editing or adding a child stores the Id of its section.
                    builderMain.Append("{0}    if (myapp.LastSectionOpened == undefined) {{");
                    builderMain.Append("{0}        myapp.LastSectionOpened = 0;");
                    builderMain.Append("{0}    }};");
                    builderMain.Append("{0}    var option;");
                    // Only the section whose Id equals LastSectionOpened opens expanded.
                    builderMain.Append("{0}    if (myapp.LastSectionOpened == intSectionId) {{");
                    builderMain.Append("{0}        // If the last Section was the one that was opened Open it");
                    builderMain.Append("{0}        option = {{ collapsed: false }};");
                    builderMain.Append("{0}    }} else {{");
                    builderMain.Append("{0}        option = {{ collapsed: true }};");
                    builderMain.Append("{0}    }}");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}    collapsibleContent_{1}(element, contentItem, SectionName, option);");
                    builderMain.Append("{0}}};");
                   
                    // Add our JavaScript code to the file
                    host.AddScreenCodeBehind(string.Format(builderMain.ToString(),
                        Environment.NewLine, // {0}
                        host.ScreenName, // {1}
                        entitySetName // {2}
                        ));

                    // Create the event function
                    builderMain.Clear();
                    // Runs once for each section's NestedElements value. It records the Id and the
                    // element, then loads that section's children.
                    builderMain.Append("{0}myapp.{1}.NestedElements_render = function (element, contentItem) {{");
                    builderMain.Append("{0}    // Get the Id of the {4}");
                    builderMain.Append("{0}    var int{4}Id = contentItem.value;");
                    builderMain.Append("{0}    // Save values for reload later");
                    // Inserting at index groupCounter appends, so _int{4}Id[i] and _element[i]
                    // always describe the same section.
                    builderMain.Append("{0}    _int{4}Id.splice(groupCounter, 0, int{4}Id);");
                    builderMain.Append("{0}    _element.splice(groupCounter, 0, element);");
                    builderMain.Append("{0}    // Increase groupCounter");
                    // SaveChanges reloads sections 0 to groupCounter-1, so the counter must grow
                    // together with both arrays.
                    builderMain.Append("{0}    groupCounter = groupCounter + 1;");
                    builderMain.Append("{0}    // Load ");
                    builderMain.Append("{0}    getElementsForSection_{1}(int{4}Id, element);");
                    builderMain.Append("{0}}};");

                    // Add our JavaScript code to the file
                    host.AddScreenCodeBehind(string.Format(builderMain.ToString(),
                        Environment.NewLine, // {0}
                        host.ScreenName, // {1}
                        entitySetName, // {2}
                        childEntitySetName, // {3}
                        collectionDataType.Name, // {4}
                        relatedDataType.Name //{5}
                        ));

                    // This function wraps the element in a Collapsible List Item
                    builderMain.Clear();
                    // Turns a rendered element into a jQuery Mobile collapsible whose header is
                    // groupTitle.
                    builderMain.Append("{0}function collapsibleContent_{1}(element, contentItem, groupTitle, options) {{");
                    builderMain.Append("{0}    // From:");
                    builderMain.Append("{0}    // jQuery Mobile Collapsible Content Control with LightSwitch\t");
                    builderMain.Append("{0}    // http://blog.example/jquery-mobile-collapsible-content-control-with-lightswitch/");
                    builderMain.Append("{0}    // Blog Author - @blogauthor");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}    // provide some defaults for the optional 'options' parameter");
                    builderMain.Append("{0}    var defaults = {{ dataTheme: 'b', contentTheme: 'b', collapsed: false }};");
                    // Extending an empty object leaves the defaults untouched. Any caller option,
                    // such as collapsed, overrides the default.
                    builderMain.Append("{0}    options = $.extend({{}}, defaults, options);");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}    // create a header based on the displayName of the bound content");
                    builderMain.Append("{0}    var h1 = $('<h1>').text(groupTitle);");
                    builderMain.Append("{0}");
                    // The h1 is prepended before the wrap, so it becomes the first child and
                    // jQuery Mobile uses it as the collapsible header.
                    builderMain.Append("{0}    $(element).prepend(h1);");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}    // build the <div> for the jQM collapsible content control");
                    // The collapsed value is written as the text "true" or "false" into
                    // data-collapsed.
                    builderMain.Append("{0}    var DIV = $('<div data-role=collapsible data-theme=a data-collapsed=' + options.collapsed + ' />');");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}    // wrap the existing children with this div");
                    // Moves all existing children, the h1 included, inside the new div.
                    builderMain.Append("{0}    $(element).children().wrapAll(DIV);");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}    // tell jQM to render the new <div>");
                    builderMain.Append("{0}    DIV.trigger('create');");
                    builderMain.Append("{0}}}");

                    // Add our JavaScript code to the file
                    host.AddScreenCodeBehind(string.Format(builderMain.ToString(),
                        Environment.NewLine, // {0}
                        host.ScreenName // {1}
                        ));

                    // This function loads the related items of a section
                    builderMain.Clear();
                    // Loads the children of one parent into the given element. It is called both
                    // on first render and after every child save.
                    builderMain.Append("{0}function getElementsForSection_{1}({4}Id, element) {{");
                    builderMain.Append("{0}    // clear element");
                    // The element is emptied first, so a reload replaces the old list instead of
                    // appending to it.
                    builderMain.Append("{0}    $(element).empty();");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}    // Get Elements");
                    builderMain.Append("{0}    var Int32 = ':Int32';");
                    // With parent type Order and Id 7, the filter becomes "(Order/Id eq 7)".
                    builderMain.Append("{0}    var filter = '({4}/Id eq ' + msls._toODataString({4}Id, Int32) + ')';");
                    // Wrapping the query in showProgress displays a progress indicator while the
                    // query runs.
                    builderMain.Append("{0}    msls.showProgress(myapp.activeDataWorkspace.ApplicationData.{3}");
                    builderMain.Append("{0}    .filter(filter)");
                    builderMain.Append("{0}    .execute()");
                    builderMain.Append("{0}    .then(function (result) {{");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}        // Make an array of buttons");
                    builderMain.Append("{0}        var objButton = new Array();");
                    builderMain.Append("{0}        // Create a JQuery Mobile container");
                    builderMain.Append("{0}        var objFieldcontain = $('<div data-role=fieldcontain />');");
                    builderMain.Append("{0}        var objFieldset = $('<fieldset data-role=controlgroup />');");
                    builderMain.Append("{0}        objFieldset.appendTo($(objFieldcontain));");
                    builderMain.Append("{0}        var CustomUl = $('<ul class=msls-listview ui-listview data-role=listview data-inset=false></ul>');");
                    builderMain.Append("{0}        CustomUl.appendTo($(objFieldset));");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}        // Loop through each page");
                    // Counting starts from 1, so objButton[0] is never set.
                    builderMain.Append("{0}        var index = 0;");
                    builderMain.Append("{0}        var Entities = result.results;");
                    builderMain.Append("{0}        Entities.forEach(function (entity) {{");
                    builderMain.Append("{0}            index = index + 1;");
                    builderMain.Append("{0}            // Create Button text");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}            // Get Summary Property");
                    builderMain.Append("{0}            var entityType = entity.details.getModel();");
                    builderMain.Append("{0}            var summaryAttribute = getAttributeForEntity_{1}(entityType, ':@SummaryProperty');");
                    builderMain.Append("{0}            var SummaryProperty = summaryAttribute.property.name;");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}            var shortText = eval('entity.' + SummaryProperty);");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}            // Trim text if it is long");
                    // Text longer than 200 characters is cut to 200. The last, possibly partial,
                    // word is dropped and "..." is added.
                    builderMain.Append("{0}            if (shortText.length > 200) {{");
                    // Trimming happens only on this branch, so shorter text keeps any surrounding
                    // spaces.
                    builderMain.Append("{0}                shortText = jQuery.trim(shortText)");
                    builderMain.Append("{0}                    .substring(0, 200).split(' ').slice(0, -1).join(' ') + '...';");
                    builderMain.Append("{0}            }}");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}            var CustomDiv = '<li tabindex=0 data-msls=true ';");
                    builderMain.Append("{0}");
                    // The child's Id and the parent's Id are embedded as literal arguments of the
                    // click handler.
                    builderMain.Append("{0}            CustomDiv = CustomDiv + 'onclick=edit{3}_{1}(' + entity.Id + ',' + {4}Id + '); ';");
                    builderMain.Append("{0}            CustomDiv = CustomDiv + 'return=false rel=external';");
                    builderMain.Append("{0}            CustomDiv = CustomDiv + '>';");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}            CustomDiv = CustomDiv + '<div class=msls-text-container>';");
                    // Passing the text through .text() and then .html() turns characters such as <
                    // and & into entities before they are inserted into the markup.
                    builderMain.Append("{0}            CustomDiv = CustomDiv + '<label class=msls-label-text>' + $('<div>').text(shortText).html() + '</label>';");
                    builderMain.Append("{0}            CustomDiv = CustomDiv + '</div>';");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}            CustomDiv = CustomDiv + '</div>';");
                    builderMain.Append("{0}            CustomDiv = CustomDiv + '<div class=msls-clear></div>';");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}            CustomDiv = CustomDiv + '</li>';");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}            // Create the Button");
                    // Each list item is created from the markup string built above.
                    builderMain.Append("{0}            objButton[index] = $(CustomDiv);");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}            // Add Div to the CustomUl");
                    builderMain.Append("{0}            objButton[index].appendTo($(CustomUl));");
                    builderMain.Append("{0}        }})");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}        // Add contaner to the element");
                    // The fieldset, which holds the list, is appended only after every item has
                    // been added.
                    builderMain.Append("{0}        objFieldset.appendTo($(element));");
                    builderMain.Append("{0}        // Tell JQuery Mobile to render");
                    // jQuery Mobile styles the new list once it is told to process the inserted
                    // markup.
                    builderMain.Append("{0}        objFieldset.trigger('create');");
                    builderMain.Append("{0}    }}))");
                    builderMain.Append("{0}}};");

                    // Add our JavaScript code to the file
                    host.AddScreenCodeBehind(string.Format(builderMain.ToString(),
                        Environment.NewLine, // {0}
                        host.ScreenName, // {1}
                        entitySetName, // {2}
                        childEntitySetName, // {3}
                        collectionDataType.Name, // {4}
                        relatedDataType.Name //{5}
                        ));


                    // This function loads the selected item and shows its popup
                    builderMain.Clear();
                    // Fetches the child with the given Id, assigns it to the child screen property
                    // and opens the child popup.
                    builderMain.Append("{0}function edit{3}_{1}(entityId, {4}Id ) {{");
                    builderMain.Append("{0}    myapp.LastSectionOpened = {4}Id;");
                    builderMain.Append("{0}    // Create a filter");
                    builderMain.Append("{0}    var int32 = ':Int32';");
                    // For entityId 12, the filter is "(Id eq 12)", which yields at most one
                    // result.
                    builderMain.Append("{0}    var filter = '(Id eq ' + msls._toODataString(entityId, int32) + ')';");
                    builderMain.Append("{0}    // Use filter in query to get the page");
                    builderMain.Append("{0}    myapp.activeDataWorkspace.ApplicationData.{3}");
                    builderMain.Append("{0}        .filter(filter)");
                    builderMain.Append("{0}        .execute()");
                    builderMain.Append("{0}        .then(function (result) {{");
                    // When the query returns no rows, results[0] is undefined.
                    builderMain.Append("{0}            SelectedEntity = result.results[0];");
                    // {6} is the child screen property's name as given by the host.
                    builderMain.Append("{0}            _screen.{6} = SelectedEntity;");
                    builderMain.Append("{0}            _screen.showPopup('{5}Popup');");
                    builderMain.Append("{0}        }});");
                    builderMain.Append("{0}}};");

                    // Add our JavaScript code to the file
                    host.AddScreenCodeBehind(string.Format(builderMain.ToString(),
                        Environment.NewLine, // {0}
                        host.ScreenName, // {1}
                        entitySetName, // {2}
                        childEntitySetName, // {3}
                        collectionDataType.Name, // {4}
                        relatedDataType.Name, //{5}
                        childScreenPropertyName //{6}
                        ));


                    // Build a function to help with SCREEN events
                    builderMain.Clear();
                    // {2} puts the parent collection's screen property name in a comment that heads
                    // this block of parent handlers.
                    builderMain.Append("{0}// {2}");
                    builderMain.Append("{0}");
                    // The "_execute" means this is the function that will be run
                    builderMain.Append("{0}myapp.{1}.SaveDataMain_execute = function (screen) {{");
                    builderMain.Append("{0}    SaveMainChanges_{1}();");
                    builderMain.Append("{0}}};");
                    builderMain.Append("{0}myapp.{1}.AddMainData_execute = function (screen) {{");
                    builderMain.Append("{0}    // Create A New Record");
                    // Binds the popup to a new, unsaved parent entity.
                    builderMain.Append("{0}    screen.{4} = new myapp.{4}();");
                    builderMain.Append("{0}    screen.showPopup('{4}Popup');");
                    builderMain.Append("{0}}};");
                    builderMain.Append("{0}myapp.{1}.DeleteDataMain_execute = function (screen) {{");
                    builderMain.Append("{0}    // Delete");
                    builderMain.Append("{0}    screen.{4}.deleteEntity();");
                    builderMain.Append("{0}    SaveMainChanges_{1}();");
                    builderMain.Append("{0}}};");
                    builderMain.Append("{0}myapp.{1}.EditMainData_execute = function (screen) {{");
                    builderMain.Append("{0}    // Show the Popup");
                    // Edits the row currently selected in the parent list.
                    builderMain.Append("{0}    screen.{4} = screen.{2}.selectedItem;");
                    builderMain.Append("{0}    screen.showPopup('{4}Popup');");
                    builderMain.Append("{0}}};");

                    // Append the Event Function Method to the File
                    host.AddScreenCodeBehind(string.Format(builderMain.ToString(),
                        Environment.NewLine, // {0}
                        host.ScreenName, // {1}
                        primaryDataSourceProperty.Name, // {2}
                        childEntitySetName, // {3}
                        collectionDataType.Name, // {4}
                        relatedDataType.Name //{5}
                        ));

                    // Build a function to help with SCREEN events
                    builderMain.Clear();
                    // {3} puts the child entity set name in a comment that heads the child
                    // handlers.
                    builderMain.Append("{0}// {3}");
                    builderMain.Append("{0}");
                    // The "_execute" means this is the function that will be run
                    builderMain.Append("{0}myapp.{1}.SaveData_execute = function (screen) {{");
                    builderMain.Append("{0}    SaveChanges_{1}();");
                    builderMain.Append("{0}}};");
                    builderMain.Append("{0}myapp.{1}.AddData_execute = function (screen) {{");
                    builderMain.Append("{0}    // Create A New Record");
                    // Creates a new child and links it to the selected parent through the
                    // generated set{4} method.
                    builderMain.Append("{0}    SelectedEntity = new myapp.{5}();");
                    builderMain.Append("{0}    SelectedEntity.set{4}(screen.{2}.selectedItem);");
                    builderMain.Append("{0}    myapp.LastSectionOpened = screen.{2}.selectedItem.Id;");
                    builderMain.Append("{0}    _screen.{6} = SelectedEntity;");
                    builderMain.Append("{0}    _screen.showPopup('{5}Popup');");
                    builderMain.Append("{0}}};");
                    builderMain.Append("{0}myapp.{1}.DeleteData_execute = function (screen) {{");
                    builderMain.Append("{0}    // Delete");
                    builderMain.Append("{0}    SelectedEntity.deleteEntity();");
                    builderMain.Append("{0}    SaveChanges_{1}();");
                    builderMain.Append("{0}}};");
                    // This function will Undo outstanding changes then close the dialog
                    builderMain.Append("{0}myapp.{1}.CancelData_execute = function (screen) {{");
                    builderMain.Append("{0}    // Discard Changes");
                    // Discards every pending change in ApplicationData, whichever popup is open.
                    builderMain.Append("{0}    screen.details.dataWorkspace.ApplicationData.details.discardChanges();");
                    builderMain.Append("{0}    // Close Popup");
                    builderMain.Append("{0}    _screen.closePopup();");
                    builderMain.Append("{0}}};");

                    // Append the Event Function Method to the File
                    host.AddScreenCodeBehind(string.Format(builderMain.ToString(),
                        Environment.NewLine, // {0}
                        host.ScreenName, // {1}
                        primaryDataSourceProperty.Name, // {2}
                        childEntitySetName, // {3}
                        collectionDataType.Name, // {4}
                        relatedDataType.Name, //{5}
                        childScreenPropertyName //{6}
                        ));



                    // Build a function used to save changes
                    builderMain.Clear();
                    builderMain.Append("{0}// Save");
                    builderMain.Append("{0}");
                    // Saves everything. On success it closes the popup and reloads the parent
                    // list. On failure it shows the error, cancels the changes, closes the popup
                    // and reloads.
                    builderMain.Append("{0}function SaveMainChanges_{1}() {{");
                    builderMain.Append("{0}    // Save changes");
                    builderMain.Append("{0}    myapp.applyChanges().then(function () {{");
                    builderMain.Append("{0}        // Close Popup");
                    builderMain.Append("{0}        _screen.closePopup();");
                    builderMain.Append("{0}        // Reload");
                    builderMain.Append("{0}        _screen.{2}.load();");
                    builderMain.Append("{0}    }}, function fail(e) {{");
                    builderMain.Append("{0}        // Show the error.");
                    builderMain.Append("{0}        msls.showMessageBox(e.message, {{ title: 'Error' }}).then(function () {{");
                    builderMain.Append("{0}            // Cancel Changes");
                    builderMain.Append("{0}            myapp.cancelChanges();");
                    builderMain.Append("{0}            // Close Popup");
                    builderMain.Append("{0}            _screen.closePopup();");
                    builderMain.Append("{0}            // Reload");
                    builderMain.Append("{0}            _screen.{2}.load();");
                    builderMain.Append("{0}        }});");
                    builderMain.Append("{0}    }});");
                    builderMain.Append("{0}}}");
                    // On success it reloads every recorded section rather than only the edited
                    // one. On failure it shows the error, discards the changes and leaves the
                    // popup open.
                    builderMain.Append("{0}function SaveChanges_{1}() {{");
                    builderMain.Append("{0}    // Save changes");
                    builderMain.Append("{0}    myapp.applyChanges().then(function () {{");
                    builderMain.Append("{0}        // Close Popup");
                    builderMain.Append("{0}        _screen.closePopup();");
                    builderMain.Append("{0}        // Load all sections");
                    // Iterates over the Id and element pairs recorded by NestedElements_render.
                    builderMain.Append("{0}        for (var i = 0; i < groupCounter; i++) {{");
                    builderMain.Append("{0}            // Load the Section ");
                    builderMain.Append("{0}            getElementsForSection_{1}(_int{4}Id[i], _element[i]);");
                    builderMain.Append("{0}        }}");
                    builderMain.Append("{0}    }}, function fail(e) {{");
                    builderMain.Append("{0}        // Show the error.");
                    builderMain.Append("{0}        msls.showMessageBox(e.message, {{ title: 'Error' }}).then(function () {{");
                    builderMain.Append("{0}            // Discard Changes");
                    builderMain.Append("{0}            _screen.details.dataWorkspace.ApplicationData.details.discardChanges();");
                    builderMain.Append("{0}        }});");
                    builderMain.Append("{0}    }});");
                    builderMain.Append("{0}}}");

                    // Append the Event Function Method to the File
                    host.AddScreenCodeBehind(string.Format(builderMain.ToString(),
                        Environment.NewLine, // {0}
                        host.ScreenName, // {1}
                        primaryDataSourceProperty.Name, // {2}
                        childEntitySetName, // {3}
                        collectionDataType.Name, // {4}
                        relatedDataType.Name //{5}
                        ));

                    // * Utility functions            
                    // Build a function useful to get an entity property
                    builderMain.Clear();
                    builderMain.Append("{0}// Utility");
                    builderMain.Append("{0}");
                    // Returns the first entry when the model attribute is an array, or the
                    // attribute itself when it is not. It returns null when the item or the
                    // attribute is missing.
                    builderMain.Append("{0}function getAttributeForEntity_{1}(item, classId) {{");
                    builderMain.Append("{0}");
                    builderMain.Append("{0}    var att = null,");
                    builderMain.Append("{0}        s = null;");
                    builderMain.Append("{0}    if (item) {{");
                    builderMain.Append("{0}        att = item[classId];");
                    builderMain.Append("{0}        if (att) {{");
                    builderMain.Append("{0}            if ($.isArray(att)) {{");
                    builderMain.Append("{0}                if (att.length > 0) {{");
                    builderMain.Append("{0}                    s = att[0];");
                    builderMain.Append("{0}                }}");
                    builderMain.Append("{0}            }} else {{");
                    builderMain.Append("{0}                s = att;");
                    builderMain.Append("{0}            }}");
                    builderMain.Append("{0}        }}");
                    builderMain.Append("{0}    }}");
                    builderMain.Append("{0}    return s;");
                    builderMain.Append("{0}}};");

                    // Append the Event Function Method to the File
                    host.AddScreenCodeBehind(string.Format(builderMain.ToString(),
                        Environment.NewLine, // {0}
                        host.ScreenName // {1}
                        ));
                }
            }
            
        }

        /// <summary>
        /// Gets the description of the screen template.
        /// </summary>
        public string Description
        {
            get {
                // The description text the designer shows for this template.
                return "Creates a Collapsible List";
            }
        }

        /// <summary>
        /// Gets the display name of the screen template.
        /// </summary>
        public string DisplayName
        {
            get { 
                // The name under which the designer lists this template.
                return "Ls Collapsible Screen";
            }
        }

        /// <summary>
        /// Gets the Uri of the preview image.
        /// </summary>
        public Uri PreviewImage
        {
            get
            {
                // The path is relative to a resource inside the LsCollapsibleList.Design assembly.
                return new Uri(@"/LsCollapsibleList.Design;component/Resources/ScreenTemplateImages/LsCollapsibleScreenTemplateLarge.png", UriKind.Relative);
            }
        }

        /// <summary>
        /// Gets a value indicating what type of RootDataSource will be required before the screen can be generated
        /// </summary>
        public RootDataSourceType RootDataSource
        {
            get 
            {
                // Flags combined with |, so either a collection or a single entity satisfies the
                // requirement.
                return RootDataSourceType.Collection | RootDataSourceType.ScalarEntity; 
            }
        }

        /// <summary>
        /// Gets a value that specifies the format string, using 
        /// recommended guidelines, suggesting how the screen should be named.
        /// Use "{0}" to indicate where the display name of the root data source should go.
        /// </summary>
        public string ScreenNameFormat
        {
            get
            {
                // The designer puts the root data source's display name in place of {0}. For
                // example, "Orders" gives "OrdersLsCollapsibleScreen".
                return "{0}LsCollapsibleScreen";
            }
        }

        /// <summary>
        /// Gets the Uri of the small icon image.
        /// </summary>
        public Uri SmallIcon
        {
            get
            {
                // The path is relative to a resource inside the LsCollapsibleList.Design assembly.
                return new Uri(@"/LsCollapsibleList.Design;component/Resources/ScreenTemplateImages/LsCollapsibleScreenTemplateSmall.png", UriKind.Relative);
            }
        }

        /// <summary>
        /// Gets whether or not this screen template supports child collections as 
        /// a primary data source.  If set to true the screen will show up in the choosescreentemplate
        /// screen when adding a new screen and user will have the options to select child collections.
        /// </summary>
        public bool SupportsChildCollections
        {
          get 
          {
              // Returning true makes the designer offer child collections for selection. Generate
              // builds the sections and popups only when at least one is chosen.
              return true; 
          }
        }

        /// <summary>
        /// Gets the internal name of the screen template.
        /// </summary>
        public string TemplateName
        {
            get
            {
                // Returns the TemplateId constant.
                return TemplateId;
            }
        }

        #endregion

    }
}
