// A plain stand-in for the design host's Microsoft.Expression.* assemblies: only what the add-in
// calls, and the few host classes that a start creates. A solution is a folder, a document is
// its XAML, and the scene is that XAML's elements, with no layout or rendering.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Expression.DesignModel.Core;
using Microsoft.Expression.DesignModel.Metadata;
using Microsoft.Expression.DesignSurface;
using Microsoft.Expression.DesignSurface.Pipeline;
using Microsoft.Expression.DesignSurface.View;
using Microsoft.Expression.DesignSurface.ViewModel;
using Microsoft.Expression.Framework.Documents;
using Microsoft.Expression.Project.Build;

namespace Microsoft.Expression.Extensibility {
    public interface IPackage {
        void Load(IServices services);
        void Unload();
    }
    public interface IServices {
        T GetService<T>() where T : class;
    }
    public class Services : IServices {
        readonly object[] services;
        public Services(params object[] services) {
            this.services = services;
        }
        public T GetService<T>() where T : class {
            return services.OfType<T>().FirstOrDefault();
        }
    }
}
namespace Microsoft.Expression.Framework {
    public interface IMessageDisplayService {
    }
    public interface ICommandLineService {
    }
    public class UIThreadDispatcher {
        public static readonly UIThreadDispatcher Instance = new UIThreadDispatcher();
        public void BeginInvoke(DispatcherPriority priority, Delegate method) {
            Dispatcher.CurrentDispatcher.BeginInvoke(priority, method);
        }
    }
}
namespace Microsoft.Expression.Framework.UserInterface {
    public interface IWindowService {
    }
}
namespace Microsoft.Expression.Framework.Commands {
    public enum CommandInvocationSource {
        MainMenu
    }
    public interface ICommandService {
        void Execute(string command, CommandInvocationSource source);
    }
}
namespace Microsoft.Expression.Framework.Documents {
    public interface IDocumentService {
        IEnumerable<object> Documents { get; }
        void CloseDocument(object document);
    }
    public interface IViewService {
        object ActiveView { get; }
    }
    public class ViewService : IViewService {
        public object ActiveView { get; set; }
    }
    public class DocumentReference {
        public DocumentReference(string path) {
            Path = path;
        }
        public string Path { get; private set; }
        public string DisplayName { get { return System.IO.Path.GetFileName(Path); } }
    }
}
namespace Microsoft.Expression.Project {
    public class SolutionEventArgs : EventArgs {
    }
    public class Solution {
        public Solution(params IProject[] projects) {
            Projects = projects;
        }
        public IEnumerable<IProject> Projects { get; private set; }
    }
    public interface IProject {
        IEnumerable<IProjectItem> Items { get; }
    }
    public interface IProjectItem {
        DocumentReference DocumentReference { get; }
        void OpenView(bool makeActive);
    }
    public interface IProjectManager {
        Solution CurrentSolution { get; }
        BuildManager BuildManager { get; }
        event EventHandler<SolutionEventArgs> SolutionOpened;
    }
    public class ProjectManager : IProjectManager {
        readonly ViewService viewService;
        public ProjectManager(ViewService viewService) {
            this.viewService = viewService;
        }
        public Solution CurrentSolution { get; private set; }
        public BuildManager BuildManager { get; private set; }
        public event EventHandler<SolutionEventArgs> SolutionOpened;
        /// <summary>Opens a folder as a solution of one project whose items are its files.</summary>
        public void OpenSolution(string folder) {
            CurrentSolution = new Solution(new FolderProject(folder, viewService));
            if(SolutionOpened != null)
                SolutionOpened(this, new SolutionEventArgs());
        }
    }
    class FolderProject : IProject {
        public FolderProject(string folder, ViewService viewService) {
            Items = Directory.GetFiles(folder).Select(file => new ProjectItem(file, viewService)).ToList();
        }
        public IEnumerable<IProjectItem> Items { get; private set; }
    }
    class ProjectItem : IProjectItem {
        readonly ViewService viewService;
        public ProjectItem(string path, ViewService viewService) {
            DocumentReference = new DocumentReference(path);
            this.viewService = viewService;
        }
        public DocumentReference DocumentReference { get; private set; }
        public void OpenView(bool makeActive) {
            WPFSceneView view = new WPFSceneView(DocumentReference);
            if(makeActive)
                viewService.ActiveView = view;
        }
    }
}
namespace Microsoft.Expression.Project.Build {
    public class BuildCompletedEventArgs : EventArgs {
    }
    public class BuildManager {
        public event EventHandler<BuildCompletedEventArgs> BuildCompleted;
    }
}
namespace Microsoft.Expression.DesignModel.Metadata {
    public class ReferenceStep {
        public ReferenceStep(string name) {
            Name = name;
        }
        public string Name { get; private set; }
    }
    public class PropertyReference {
        public PropertyReference(ReferenceStep step) {
            Step = step;
        }
        public ReferenceStep Step { get; private set; }
    }
}
namespace Microsoft.Expression.DesignModel.Core {
    public class DocumentNode {
        public DocumentNode(object value) {
            Value = value;
        }
        public object Value { get; private set; }
    }
    public class DocumentNodePath {
        public DocumentNodePath(DocumentNode node) {
            Node = node;
        }
        public DocumentNode Node { get; private set; }
    }
}
namespace Microsoft.Expression.DesignSurface {
    /// <summary>Holds its changes until Commit applies them; disposing first drops them.</summary>
    public class SceneEditTransaction : IDisposable {
        Action changes;
        internal void Add(Action change) {
            changes += change;
        }
        public void Commit() {
            if(changes != null)
                changes();
            changes = null;
        }
        public void Dispose() {
            changes = null;
        }
    }
}
namespace Microsoft.Expression.DesignSurface.Pipeline {
    public enum ViewMode {
        Preview,
        Editing
    }
}
namespace Microsoft.Expression.DesignSurface.ViewModel {
    public class SceneViewModel {
        public SceneElement ActiveEditingContainer { get; internal set; }
        public ReferenceStep ActiveEditingProperty { get; internal set; }
        public DocumentNodePath ActiveEditingPath { get; internal set; }
        public SceneEditTransaction CreateEditTransaction(string description, bool hidden) {
            return new SceneEditTransaction();
        }
    }
    /// <summary>A XAML element: its x:Name is the display name and its attributes are the properties.</summary>
    public class SceneElement {
        static readonly XName NameAttribute = XName.Get("Name", "http://schemas.microsoft.com/winfx/2006/xaml");
        public SceneElement(XElement xml, SceneViewModel viewModel) {
            Xml = xml;
            ViewModel = viewModel;
        }
        public XElement Xml { get; private set; }
        public SceneViewModel ViewModel { get; private set; }
        public string DisplayName { get { return (string)Xml.Attribute(NameAttribute) ?? string.Empty; } }
        public IEnumerable<ReferenceStep> GetProperties() {
            return Xml.Attributes().Where(item => !item.IsNamespaceDeclaration).Select(item => new ReferenceStep(item.Name.LocalName));
        }
        public object GetComputedValue(PropertyReference reference) {
            return reference.Step == null ? null : (string)Xml.Attribute(reference.Step.Name);
        }
    }
}
namespace Microsoft.Expression.DesignSurface.View {
    public class SceneView {
        public SceneView(DocumentReference documentReference) {
            DocumentReference = documentReference;
            ViewModel = new SceneViewModel();
            Element = new SceneElement(XDocument.Load(documentReference.Path).Root, ViewModel);
        }
        public DocumentReference DocumentReference { get; private set; }
        public SceneViewModel ViewModel { get; private set; }
        public SceneElement Element { get; private set; }
        public Rect GetBounds(SceneElement element) {
            // There is no layout: every element spans the whole surface.
            return new Rect(0, 0, double.PositiveInfinity, double.PositiveInfinity);
        }
        public IList<SceneElement> GetElementsInRectangle(Rect rectangle, object filter, object selector, bool includeHidden) {
            return Element.Xml.Descendants().Select(item => new SceneElement(item, ViewModel)).ToList();
        }
    }
    public class WPFSceneView : SceneView {
        public WPFSceneView(DocumentReference documentReference) : base(documentReference) {
        }
        public ViewMode ViewMode { get; set; }
    }
}
namespace Microsoft.Expression.DesignSurface.SceneCommands {
    public static class ControlStylingOperations {
        public static DocumentNodePath ProvideStyleOrTemplateNodePath(SceneElement element, PropertyReference reference) {
            return new DocumentNodePath(new DocumentNode(element.GetComputedValue(reference)));
        }
        /// <summary>Through the transaction, makes the property's value the view model's editing container.</summary>
        public static void SetActiveEditingContainer(SceneElement element, ReferenceStep property, DocumentNode node, DocumentNodePath path, bool selectElement, SceneEditTransaction transaction) {
            transaction.Add(() => {
                element.ViewModel.ActiveEditingContainer = element;
                element.ViewModel.ActiveEditingProperty = property;
                element.ViewModel.ActiveEditingPath = path;
            });
        }
    }
}
