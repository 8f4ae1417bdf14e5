/*
 * Defines an installer class that installer tools discover and run, plus an empty placeholder
 * class. Once an installation commits, the installer starts an executable that sits in the same
 * folder as this assembly. Any error while doing so is caught, so it never affects the install.
 */
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;

namespace RunAfterInstall
{
    public class EmptyPlaceholder
    {
        public EmptyPlaceholder()
        {
        }
    }
    
 
        /// <summary>
        /// RunInstaller(true) lets installer tools create this class and call its overrides.
        /// </summary>
        [RunInstaller(true)]
        public class Installer1 : System.Configuration.Install.Installer
        {
            private System.ComponentModel.IContainer components;

            public Installer1()
            {

                // This call is required by the Designer.
                InitializeComponent();

                // Add initialization code after the call to InitializeComponent
            }

             protected override void OnCommitted(IDictionary savedState) 
             {
                    // The base call runs first, so Committed event handlers finish before the
                    // launch.
                    base.OnCommitted(savedState); 

                  try 
                  {
                    // The executing assembly's location gives the folder its files were installed
                    // into.
                    FileInfo assemblyFile = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    string path;

                    // Setting the current directory makes it the started program's working
                    // directory, so relative paths resolve there.
                    Directory.SetCurrentDirectory(path = assemblyFile.DirectoryName);
                    // Process.Start does not wait for the program to exit, so the commit finishes
                    // while it runs.
                    Process.Start(path + "\\" + "RequiredComponentsInstaller.exe");
                  }
                  catch 
                  {
                    // A missing file or a failed start is ignored, so the committed install still
                    // succeeds.
                    return; // Terminate on exception. 
                  }
                 }
            
            protected override void Dispose( bool disposing )
            {
                if( disposing )
                {
                    // The container exists only after InitializeComponent has run.
                    if (components != null) 
                        components.Dispose();
                }
                base.Dispose( disposing );
            }

            #region Component Designer generated code
            /// <summary>
            /// Required method for Designer support - do not modify
            /// the contents of this method with the code editor.
            /// </summary>
            private void InitializeComponent()
            {
                this.components = new System.ComponentModel.Container();
            }
            #endregion
        }
}
