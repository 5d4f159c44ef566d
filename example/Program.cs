// Does the design host's part: finds the add-in with MEF, loads it with the stand-in services,
// opens the solution folder given as the argument and prints what the designer then shows.
using System;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Threading;
using Microsoft.Expression.DesignSurface.View;
using Microsoft.Expression.DesignSurface.ViewModel;
using Microsoft.Expression.Extensibility;
using Microsoft.Expression.Framework.Documents;
using Microsoft.Expression.Project;

namespace ThemeEditorAddIn.Example {
    public static class Program {
        static void Main(string[] args) {
            ViewService viewService = new ViewService();
            Open(args[0], viewService);
            WPFSceneView view = (WPFSceneView)viewService.ActiveView;
            if(view == null) {
                Console.WriteLine("No MainWindow.xaml");
                return;
            }
            SceneViewModel model = view.ViewModel;
            Console.WriteLine("Document: " + view.DocumentReference.DisplayName);
            Console.WriteLine("View mode: " + view.ViewMode);
            Console.WriteLine(model.ActiveEditingContainer == null ? "Editing: nothing" : "Editing: " + model.ActiveEditingContainer.DisplayName + "." + model.ActiveEditingProperty.Name + " = " + model.ActiveEditingPath.Node.Value);
        }
        /// <summary>Loads the add-in, opens the folder as a solution and runs the Dispatcher until idle.</summary>
        public static void Open(string folder, ViewService viewService) {
            ProjectManager projectManager = new ProjectManager(viewService);
            using(DirectoryCatalog catalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "ThemeEditorAddIn.dll"))
            using(CompositionContainer container = new CompositionContainer(catalog)) {
                foreach(IPackage package in container.GetExportedValues<IPackage>())
                    package.Load(new Services(viewService, projectManager));
            }
            projectManager.OpenSolution(folder);
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }
    }
}
