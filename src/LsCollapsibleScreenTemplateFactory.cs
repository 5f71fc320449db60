/*
 * Exposes the collapsible screen template to the LightSwitch designer via a MEF export, limited to
 * the mobile web platform and both edit modes.
 */
using Microsoft.LightSwitch.Designers.ScreenTemplates.Model;
using Microsoft.LightSwitch.DesignTime;
using System.ComponentModel.Composition;
using Microsoft.LightSwitch;

namespace LsCollapsibleList.ScreenTemplates
{
    [Export(typeof(IScreenTemplateFactory))]
    [Template("LsCollapsibleList:LsCollapsibleScreenTemplate", ScreenEditMode.Both)]
    [TargetPlatform("MobileWeb")]
    internal class LsCollapsibleScreenTemplateFactory : IScreenTemplateFactory
    {
        /// <summary>
        /// Returns a new template instance per call rather than a cached one.
        /// </summary>
        public IScreenTemplate CreateScreenTemplate()
        {
            return new LsCollapsibleScreenTemplate();
        }
    }
}
