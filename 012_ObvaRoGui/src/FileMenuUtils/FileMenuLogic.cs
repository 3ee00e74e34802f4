/*
 * Runs a file menu's New, Open, Save, Save As, Close and Exit commands through callbacks held in
 * FileMenuOperations. All commands share the current file name and a dirty state, made of an
 * internal flag plus an optional IChangeTracking model. New, Open, Close and Exit first ask
 * whether to save unsaved changes, while Save and Save As save straight away. Each successful new,
 * load, save or close clears the flag and accepts the model's changes, so the document then counts
 * as clean. Subclasses attach the protected On methods to UI events.
 */
using System;
using System.ComponentModel;

namespace ObvaRo.Gui.FileMenuUtils
{
	public class FileMenuLogic
	{
		private bool unsavedChanges;
		private string fileName;
		private IChangeTracking model;
		private readonly FileMenuOperations ops;
		private bool runningExitHandler;

		public FileMenuLogic(FileMenuOperations ops)
		{
			this.ops = ops ?? throw new ArgumentNullException(nameof(ops));
		}

		public void SetUnsavedChanges()
		{
			unsavedChanges = true;
		}

		public void RegisterChangeTrackingModel(IChangeTracking model)
		{
			this.model = model;
		}

		private void DoNew()
		{
			fileName = null;
			ops.New();
			unsavedChanges = false;
			model?.AcceptChanges();
		}

		private void DoLoad()
		{
			var newFilename = ops.PromptForFileLocation(FileMenuAction.Open);
			if (!string.IsNullOrEmpty(newFilename)) {
				DoLoad(newFilename);
			}
		}

		public void DoLoad(string newFilename)
		{
			fileName = newFilename;
			ops.Load(fileName);
			unsavedChanges = false;
			model?.AcceptChanges();
		}

		private void DoSave(string newFileName)
		{
			fileName = newFileName;
			ops.Save(fileName);
			unsavedChanges = false;
			model?.AcceptChanges();
		}

		/// <summary>
		/// True if SetUnsavedChanges was called since the last new, load, save or close, or if the
		/// registered model reports changes.
		/// </summary>
		private bool HaveChanges =>
			unsavedChanges || (model != null && model.IsChanged);

		/// <summary>
		/// A null prompt result cancels the whole action. True saves first, to the current file or
		/// to a prompted location, where an empty answer cancels. False discards the changes and
		/// runs the action. When ops cannot save, the user is never asked and the action runs.
		/// </summary>
		private void CheckSaveAndContinue(FileMenuAction menuAction, Action action) {
			if (HaveChanges && ops.CanSave) {
				var saveInfo = ops.PromptForUnsavedChanges(menuAction);
				if (saveInfo == null) {
					return;
				}
				if (saveInfo.Value) {
					if (!string.IsNullOrEmpty(fileName)) {
						DoSave(fileName);
					} else {
						var saveLocation = ops.PromptForFileLocation(menuAction);
						if (!string.IsNullOrEmpty(saveLocation)) {
							DoSave(saveLocation);
						} else {
							return;
						}
					}
				}
			}
			action();
		}
		
		protected void OnNew()
		{
			CheckSaveAndContinue(FileMenuAction.New, DoNew);
		}

		protected void OnOpen()
		{
			CheckSaveAndContinue(FileMenuAction.Open, DoLoad);
		}

		protected void OnSave()
		{
			if (!string.IsNullOrEmpty(fileName)) {
				DoSave(fileName);
			} else {
				var newFileName = ops.PromptForFileLocation(FileMenuAction.Save);
				if (!string.IsNullOrEmpty(newFileName)) {
					DoSave(newFileName);
				}
			}
		}

		protected void OnSaveAs()
		{
			var newFileName = ops.PromptForFileLocation(FileMenuAction.SaveAs);
			if (!string.IsNullOrEmpty(newFileName)) {
				DoSave(newFileName);
			}
		}

		protected void OnClose()
		{
			CheckSaveAndContinue(FileMenuAction.Close, () => { ops.Close(); unsavedChanges = false; model?.AcceptChanges(); });
		}

		protected void OnExit(object eventArgs) {
			// Prevents a second run while one is in progress, for example when ops.Exit closes the
			// window and its Closing event calls back in.
			if (runningExitHandler) {
				return;
			}
				
			runningExitHandler = true;
			DoExit(eventArgs);
			runningExitHandler = false;
		}

		private void DoExit(object eventArgs) {
			if (HaveChanges && ops.CanSave) {
				var saveInfo = ops.PromptForUnsavedChanges(FileMenuAction.Exit);
				if (saveInfo == null) {
					ops.Exit(eventArgs, false);
					return;
				}
				if (saveInfo.Value) {
					if (!string.IsNullOrEmpty(fileName)) {
						DoSave(fileName);
					} else {
						var saveLocation = ops.PromptForFileLocation(FileMenuAction.Exit);
						if (!string.IsNullOrEmpty(saveLocation)) {
							DoSave(saveLocation);
						} else {
							ops.Exit(eventArgs, false);
							return;
						}
					}
				}
			}
			ops.Exit(eventArgs, true);
		}
	}
}
