// The host's part, and no more: loads a study, creates the plug-in's activity through its
// creator, hands it the study through an input pipe, shows its panel and runs its steps.
using System;
using System.Windows;
using System.Windows.Controls;
using NovelGeneralFactoryNS;
using NovelImageObjectNS;
using NovelProtocolInterface;

namespace TUPTakenCoreHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: TUPTakenCoreHost <study.json>");
                return 2;
            }
            NovelInstance[] insts = NovelStudy.Load(args[0]);

            Application app = new Application();
            INovelActivity activity = (INovelActivity)new DllMain().CreateGFCreator().CreateObject("TUPTakenCoreActivity");
            if (activity.Init() != 0)
            {
                return 1;
            }
            activity.Inputers.Add(new NovelActivityDataPipe() { DataSource = new NovelActivityData() { DataBody = insts } });

            // The host's "next step": runs the activity on from the step it waits at.
            Button next = new Button() { Content = "下一步", Padding = new Thickness(8, 4, 8, 4) };
            next.Click += (s, e) => activity.Run();
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(next, Dock.Bottom);
            panel.Children.Add(next);
            panel.Children.Add((UIElement)activity.ActivityDisplayWidget);
            activity.ActivityDisplayWidget.Show(true);

            Window window = new Window() { Title = "TUPTakenCore", Content = panel, Width = 1200, Height = 800 };
            window.Loaded += (s, e) => activity.Run();
            return app.Run(window);
        }
    }
}
