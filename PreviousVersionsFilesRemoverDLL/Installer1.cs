/*
 * During setup, this custom action removes files left by earlier installs and records each step in
 * commitLog.txt in the target folder, which comes from the "targ" context parameter. It deletes
 * index.tfi and ssmw.exe from that folder and empties its trailers tree. It then sets a flag under
 * the current user's registry, and finally deletes a word list from a subfolder of the common
 * application data folder. Each of the three stages has its own try block, so a failure it catches
 * is logged and the next stage still runs.
 */
using System;
using System.IO;
using System.Security;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Security.Permissions;
using Microsoft.Win32;


namespace PreviousVersionsFilesRemoverDLL
{

	/// <summary>
	/// Marks this class so that installer tools running the assembly pick it up and call Install.
	/// </summary>
	[RunInstaller(true)]
	public class Installer1 : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
			components = new System.ComponentModel.Container();
		}
		#endregion 

		public Installer1()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}


		/// <summary>
		/// Walks the tree depth first, deleting every file in a folder before recursing into its
		/// subfolders.
		/// </summary>
		private void RemoveDirectoryAndItsContents(string dir)
		{
			// Any exception ends the whole walk silently, so files not yet reached stay in place.
			try 
			{
				string[] files = Directory.GetFiles(dir);
				foreach (string f in files)
				{
					File.Delete(f);
				}
				string[] dirs = Directory.GetDirectories(dir);
				foreach (string d in dirs) 
				{
					RemoveDirectoryAndItsContents(d);
				}
			}
			catch 
			{

			}
		}



		public override void Install(IDictionary savedState)
		{
			base.Install(savedState);
			FileIOPermission perm = new FileIOPermission(FileIOPermissionAccess.AllAccess, Context.Parameters["targ"]);
			// If the demand fails, the SecurityException leaves Install before the log file is
			// opened.
			perm.Demand();
			StreamWriter log = new StreamWriter(Context.Parameters["targ"]+"\\commitLog.txt");
			log.WriteLine(DateTime.Now+" - Granted File IO Permission.");

			// Only SecurityException is caught here, so IO errors from the deletes propagate out
			// of Install.
			try
			{
				if (File.Exists(Context.Parameters["targ"]+"\\index.tfi"))
				{
					File.Delete(Context.Parameters["targ"]+"\\index.tfi");
					log.WriteLine(DateTime.Now+" - "+Context.Parameters["targ"]+"index.tfi successfully deleted.");
				}

				if (File.Exists(Context.Parameters["targ"]+"\\ssmw.exe"))
				{
					File.Delete(Context.Parameters["targ"]+"\\ssmw.exe");
					log.WriteLine(DateTime.Now+" - "+Context.Parameters["targ"]+"ssmw.exe successfully deleted.");
				}

				RemoveDirectoryAndItsContents(Context.Parameters["targ"] + "/trailers/");
				log.WriteLine(DateTime.Now+" - "+Context.Parameters["targ"]+"trailers\\ and its contents successfully deleted.");
			}
			catch (SecurityException)
			{
				log.WriteLine(DateTime.Now+" - File IO Permission Denied.");
			}

			try
			{
				RegistryKey RK = Registry.CurrentUser;
				// OpenSubKey returns null when the key is missing, so SetValue then throws and the
				// catch below logs it.
				RK = RK.OpenSubKey("Software\\MireNex\\MireNex\\1.0.0.0", true);
				RK.SetValue("showWN", "yes");
				RK.Close();
			
				log.WriteLine(DateTime.Now+" - What's New dialogue registry value (showWN) set to yes.");
			}
			catch (Exception e)
			{
				log.WriteLine(DateTime.Now+" - Failed to edit registry value for 'showWN'. " + e.Message);
			}

			try
			{
				string appDataPath;
				appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MireNex";

				if (File.Exists(appDataPath+"\\weightedwordlist.wwl"))
				{
					File.Delete(appDataPath+"\\weightedwordlist.wwl");
					log.WriteLine(DateTime.Now+" - "+appDataPath+"\\weightedwordlist.wwl successfully deleted.");
				}
			}
			catch (SecurityException)
			{
				log.WriteLine(DateTime.Now + " - File IO Permission Denied.");
			}

			// Closing flushes the buffered log lines to disk.
			log.Close();
		}
	}
}
