/*
 * Holds the callbacks the file menu logic calls for each command, with unset ones left null.
 * CanLoad and CanSave report whether every callback their command path uses is set.
 */
using System;

namespace ObvaRo.Gui.FileMenuUtils
{
	public class FileMenuOperations
	{
		public Action New { get; set; }
		public Action<string> Load { get; set; }
		public Action<string> Save { get; set; }
		public Action Close { get; set; }
		public Action<object, bool> Exit { get; set; }
		public Func<FileMenuAction, bool?> PromptForUnsavedChanges { get; set; }
		public Func<FileMenuAction, string> PromptForFileLocation { get; set; }

		public bool CanLoad => Load != null && PromptForFileLocation != null;

		public bool CanSave =>
			Save != null && PromptForUnsavedChanges != null && PromptForFileLocation != null;
	}
}
