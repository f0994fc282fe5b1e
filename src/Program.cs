using System;
using System.Windows.Forms;


static class Program
{
    /// <summary>
    ///  The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
        // To customize application configuration such as set high DPI settings or default font,
        // see https://aka.ms/applicationconfiguration.
        Application.SetCompatibleTextRenderingDefault(false);
        // Applies the project's application configuration, such as high DPI and default font,
        // before the main form is created.
        ApplicationConfiguration.Initialize();
        // Runs the message loop until Form1 closes.
        Application.Run(new Form1());
    }
}
