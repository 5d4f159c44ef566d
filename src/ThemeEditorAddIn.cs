/*
 * Once a solution opens in Blend, this add-in opens the first project's MainWindow.xaml, switches
 * the designer to editing mode, and enters template or style editing for the element whose display
 * name contains "TargetControl". Load resolves the host services and subscribes to SolutionOpened.
 * The handler queues its work on the UI dispatcher at idle priority. OpenView must succeed before
 * ExecuteEditTemplate runs, because the latter reads the active view that the former produced.
 * Rebuild attaches a one-shot BuildCompleted handler that repeats the same open-and-edit step once
 * the rebuild finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Expression.Extensibility;
using System.ComponentModel.Composition;
using Microsoft.Expression.Framework;
using System.Diagnostics;
using Microsoft.Expression.Framework.Documents;
using Microsoft.Expression.Framework.Commands;
using Microsoft.Expression.Project;
using Microsoft.Expression.Framework.UserInterface;
using Microsoft.Expression.DesignSurface.View;
using Microsoft.Expression.DesignSurface;
using Microsoft.Expression.DesignSurface.ViewModel;
using Microsoft.Expression.DesignModel.Metadata;
using Microsoft.Expression.DesignSurface.SceneCommands;
using Microsoft.Expression.DesignSurface.Pipeline;

namespace DevExpress.Xpf.ThemeEditor.Blend.AddIn {
    /// <summary>
    /// Exported through MEF as an IPackage so the host can discover it and call Load and Unload.
    /// </summary>
    [Export(typeof(IPackage))]
    public class ThemeEditorAddIn : IPackage {
        /// <summary>
        /// Host services are resolved once in Initialize, and the methods below expect Load to have
        /// run first.
        /// </summary>
        IWindowService windowService;
        IMessageDisplayService messageService;
        ICommandLineService commandLineService;
        IDocumentService documentService;
        IViewService viewService;
        ICommandService commandService;
        IProjectManager projectManager;

        #region IPackage Members
        public void Load(IServices services) {
            Initialize(services);
        }
        public void Unload() {
            projectManager.SolutionOpened -= OnSolutionOpened;
            projectManager.BuildManager.BuildCompleted -= OnBuildCompleted;
        }
        #endregion
        void Initialize(IServices services) {
            windowService = services.GetService<IWindowService>();
            messageService = services.GetService<IMessageDisplayService>();
            commandLineService = services.GetService<ICommandLineService>();
            documentService = services.GetService<IDocumentService>();
            viewService = services.GetService<IViewService>();
            commandService = services.GetService<ICommandService>();
            projectManager = services.GetService<IProjectManager>();
            // Only SolutionOpened is attached here; BuildCompleted is attached by Rebuild for each
            // rebuild.
            projectManager.SolutionOpened += OnSolutionOpened;
        }
        IProject GetProject() {
            // Takes the first project of the current solution, or null if it has none. The assert
            // fires only in debug builds, so callers still check for null.
            IProject project = projectManager.CurrentSolution.Projects.FirstOrDefault();
            Debug.Assert(project != null);
            return project;
        }
        IProjectItem GetMainWindow() {
            IProject project = GetProject();
            if(project == null)
                return null;
            // Compares display names case-insensitively, so "mainwindow.xaml" also matches, and
            // only the first match is used.
            IProjectItem result = project.Items.FirstOrDefault(item => string.Equals(item.DocumentReference.DisplayName, "MainWindow.xaml", StringComparison.OrdinalIgnoreCase));
            Debug.Assert(result != null, "MainWindow.xaml does not exist.");
            return result;
        }
        void CloseDocuments() {
            // Copies the documents to a list first, so closing them does not change the sequence
            // being walked.
            documentService.Documents.ToList().ForEach(item => documentService.CloseDocument(item));
        }
        void Rebuild() {
            // Subscribes before running the command, so a build that finishes during Execute is
            // still seen; the handler detaches itself after one call.
            projectManager.BuildManager.BuildCompleted += OnBuildCompleted;
            commandService.Execute("Project_Rebuild", CommandInvocationSource.MainMenu);
        }
        bool OpenView() {
            IProjectItem mainWindow = GetMainWindow();
            if(mainWindow == null)
                return false;
            mainWindow.OpenView(true);
            // Reads the view that opening MainWindow.xaml made active and puts it in editing mode
            // so its elements can be edited.
            WPFSceneView activeView = viewService.ActiveView as WPFSceneView;
            Debug.Assert(activeView != null, "OpenView: ActiveView == null");
            activeView.ViewMode = ViewMode.Editing;
            return true;
        }
        /// <summary>
        /// Pairs a template or style property with the document node path of its value, the two
        /// inputs that SetActiveEditingContainer needs.
        /// </summary>
        class PropertyInfo {
            public PropertyInfo(ReferenceStep property, Microsoft.Expression.DesignModel.Core.DocumentNodePath path) {
                Property = property;
                Path = path;
            }
            public ReferenceStep Property { get; private set; }
            public Microsoft.Expression.DesignModel.Core.DocumentNodePath Path { get; private set; }
        }
        void ExecuteEditTemplate() {
            WPFSceneView view = viewService.ActiveView as WPFSceneView;
            SceneElement element = GetSceneElement(view, "TargetControl");
            if(element == null)
                return;
            // Returns quietly when no matching element exists or none of the three target
            // properties has a value.
            PropertyInfo targetPropertyInfo = GetTargetPropertyInfo(element);
            if(targetPropertyInfo == null)
                return;
            Debug.Assert(targetPropertyInfo != null, "ExecuteEditTemplate: targetPropertyInfo == null");
            Debug.Assert(targetPropertyInfo.Property != null, "ExecuteEditTemplate: targetPropertyInfo.Property == null");
            Debug.Assert(targetPropertyInfo.Path != null, "ExecuteEditTemplate: targetPropertyInfo.Path == null");
            Debug.Assert(targetPropertyInfo.Path.Node != null, "ExecuteEditTemplate: targetPropertyInfo.Path.Node == null");
            // The container change happens inside one edit transaction, and Commit runs before the
            // using block disposes it.
            using(SceneEditTransaction transaction = view.ViewModel.CreateEditTransaction("EditTemplateTransaction", true)) {
                ControlStylingOperations.SetActiveEditingContainer(element, targetPropertyInfo.Property, targetPropertyInfo.Path.Node, targetPropertyInfo.Path, true, transaction);
                transaction.Commit();
            }
        }
        SceneElement GetSceneElement(SceneView view, string name) {
            // Collects elements inside the bounds of the view's root element and takes the first
            // one whose display name contains the name, so "TargetControl2" would also match.
            IList<SceneElement> elements = view.GetElementsInRectangle(view.GetBounds(view.Element), null, null, false);
            return elements.FirstOrDefault(item => item.DisplayName.Contains(name));
        }
        PropertyInfo GetTargetPropertyInfo(SceneElement element) {
            // The properties are tried in a fixed order: ControlTemplate, then DataTemplate, then
            // Style. For example, if both TargetControlTemplate and TargetStyle have values, the
            // control template is edited.
            PropertyInfo result = GetPropertyInfo(element, "TargetControlTemplate");
            if(result != null)
                return result;
            result = GetPropertyInfo(element, "TargetDataTemplate");
            if(result != null)
                return result;
            result = GetPropertyInfo(element, "TargetStyle");
            if(result != null)
                return result;
            return null;
        }
        PropertyInfo GetPropertyInfo(SceneElement element, string name) {
            ReferenceStep property = GetProperty(element, name);
            PropertyReference reference = new PropertyReference(property);
            // A null computed value is treated as an unset property, and no path is looked up for
            // it.
            object value = GetValue(element, reference);
            if(value == null)
                return null;
            Microsoft.Expression.DesignModel.Core.DocumentNodePath path = GetDocumentNodePath(element, name, reference);
            return new PropertyInfo(property, path);
        }
        ReferenceStep GetProperty(SceneElement element, string name) {
            // The name match is exact and case-sensitive, and the "as" cast yields null for a
            // property that is not a ReferenceStep.
            ReferenceStep result = element.GetProperties().FirstOrDefault(item => item.Name == name) as ReferenceStep;
            Debug.Assert(result != null, "GetProperty: property == null");
            return result;
        }
        object GetValue(SceneElement element, PropertyReference reference) {
            return element.GetComputedValue(reference);
        }
        Microsoft.Expression.DesignModel.Core.DocumentNodePath GetDocumentNodePath(SceneElement element, string name, PropertyReference reference) {
            // Gets the node path of the style or template that the property reference resolves to.
            return ControlStylingOperations.ProvideStyleOrTemplateNodePath(element, reference);
        }
        void OnSolutionOpened(object sender, SolutionEventArgs e) {
            // Queued at ApplicationIdle so it runs after higher-priority dispatcher work that is
            // still pending.
            UIThreadDispatcher.Instance.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() => {
                if(OpenView())
                    ExecuteEditTemplate();
            }));
        }
        void OnBuildCompleted(object sender, Microsoft.Expression.Project.Build.BuildCompletedEventArgs e) {
            Microsoft.Expression.Project.Build.BuildManager manager = sender as Microsoft.Expression.Project.Build.BuildManager;
            // Detaches from the manager that raised the event, so each Rebuild call triggers only
            // one follow-up edit.
            manager.BuildCompleted -= OnBuildCompleted;
            // Queued at SystemIdle, below ApplicationIdle, so it runs later than other idle-time
            // work after the build.
            UIThreadDispatcher.Instance.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new Action(() => {
                if(OpenView())
                    ExecuteEditTemplate();
            }));
        }
    }
}
