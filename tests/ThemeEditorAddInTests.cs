/*
 * These tests write a throwaway solution folder holding one XAML file, run the example host's Open
 * on it, and then inspect the view it left active. Open loads the add-in, opens the folder and
 * pumps the dispatcher until idle, so the add-in's queued work has run before any assertion. The
 * cases vary the file name, the element's x:Name and which Target attributes are set.
 */
using System;
using System.IO;
using Microsoft.Expression.DesignSurface.Pipeline;
using Microsoft.Expression.DesignSurface.View;
using Microsoft.Expression.DesignSurface.ViewModel;
using Microsoft.Expression.Framework.Documents;
using ThemeEditorAddIn.Example;
using Xunit;

namespace ThemeEditorAddIn.Tests {
    public class ThemeEditorAddInTests {
        /// <summary>
        /// ActiveView stays null unless some project item opened its view with makeActive, so the
        /// cast can return null.
        /// </summary>
        static SceneView Open(string folder, ViewService viewService) {
            Program.Open(folder, viewService);
            return (SceneView)viewService.ActiveView;
        }
        static string Solution(string fileName, string targetControl) {
            // A fresh GUID-named folder per call keeps each case's solution separate from the
            // others, since every file in the folder becomes a project item.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // The x: namespace is declared so that x:Name resolves to the attribute the stub's
            // SceneElement reads for DisplayName.
            File.WriteAllText(Path.Combine(folder, fileName), "<Window xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'><Grid>" + targetControl + "</Grid></Window>");
            return folder;
        }
        [Fact]
        public void OpensMainWindowAndEditsTheTargetControlTemplate() {
            // This reads a "sample" folder that must sit next to the test assembly.
            WPFSceneView view = (WPFSceneView)Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample"), new ViewService());
            SceneViewModel model = view.ViewModel;
            Assert.Equal("MainWindow.xaml", view.DocumentReference.DisplayName);
            Assert.Equal(ViewMode.Editing, view.ViewMode);
            Assert.Equal("TargetControl", model.ActiveEditingContainer.DisplayName);
            Assert.Equal("TargetControlTemplate", model.ActiveEditingProperty.Name);
            Assert.Equal("{StaticResource TargetTemplate}", model.ActiveEditingPath.Node.Value);
        }
        [Theory]
        [InlineData("TargetDataTemplate='D'", "TargetDataTemplate")]
        [InlineData("TargetStyle='S'", "TargetStyle")]
        [InlineData("TargetStyle='S' TargetControlTemplate='C'", "TargetControlTemplate")]
        public void EditsTheFirstSetPropertyInPriorityOrder(string properties, string expected) {
            // In the third case both attributes are set and TargetControlTemplate is expected, so
            // it outranks TargetStyle.
            SceneView view = Open(Solution("MainWindow.xaml", "<Control x:Name='TargetControl' " + properties + "/>"), new ViewService());
            Assert.Equal(expected, view.ViewModel.ActiveEditingProperty.Name);
        }
        [Fact]
        public void MatchesTheFileNameInAnyCaseAndElementNamesContainingTargetControl() {
            SceneView view = Open(Solution("mainwindow.xaml", "<Control x:Name='TargetControlHost' TargetStyle='S'/>"), new ViewService());
            Assert.Equal("mainwindow.xaml", view.DocumentReference.DisplayName);
            Assert.Equal("TargetControlHost", view.ViewModel.ActiveEditingContainer.DisplayName);
        }
        [Theory]
        [InlineData("Other.xaml", "<Control x:Name='TargetControl' TargetStyle='S'/>")]
        [InlineData("MainWindow.xaml", "<Control x:Name='Other' TargetStyle='S'/>")]
        [InlineData("MainWindow.xaml", "<Control x:Name='TargetControl'/>")]
        public void LeavesNoEditingContainerWithoutMainWindowTargetOrSetProperty(string fileName, string targetControl) {
            SceneView view = Open(Solution(fileName, targetControl), new ViewService());
            // The null-conditional lets a null view pass as well as a view whose editing container
            // was never set.
            Assert.Null(view?.ViewModel.ActiveEditingContainer);
        }
    }
}
