// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (the Windows API Code Pack's file dialogs, which no registry
// here serves). It has only the members that Yukarinette calls, and hands the work on to the framework's own
// folder and file dialogs (System.Windows.Forms).
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum CommonFileDialogResult { None, Ok, Cancel }

	public class CommonOpenFileDialog
	{
		public bool IsFolderPicker { get; set; }

		public string DefaultDirectory { get; set; }

		public string FileName { get; private set; }

		public CommonFileDialogResult ShowDialog()
		{
			if (IsFolderPicker)
			{
				using (var dialog = new FolderBrowserDialog { SelectedPath = DefaultDirectory })
				{
					return Chosen(dialog.ShowDialog(), dialog.SelectedPath);
				}
			}
			using (var dialog = new OpenFileDialog { InitialDirectory = DefaultDirectory })
			{
				return Chosen(dialog.ShowDialog(), dialog.FileName);
			}
		}

		private CommonFileDialogResult Chosen(DialogResult result, string path)
		{
			if (result != DialogResult.OK)
			{
				return CommonFileDialogResult.Cancel;
			}
			FileName = path;
			return CommonFileDialogResult.Ok;
		}
	}
}
