/*
 * Wraps a Device's camera folder name for editing and reports validation errors through
 * INotifyDataErrorInfo. The constructor sets the name and device id without validating them. Only
 * assigning CameraFolderName runs ValidateCameraFolderName. That method calls
 * ValidateDirectoryName to collect messages, stores or clears them in _validationErrors, and
 * raises ErrorsChanged. GetErrors and HasErrors read that dictionary, so a bound view sees errors
 * only after the next assignment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace WellaRen
{
	public class CameraFolderViewModel : INotifyDataErrorInfo
	{
		public CameraFolderViewModel(Device device)
		{
			// An empty folder name falls back to the camera name, so a device with no saved folder
			// starts with its camera's name; a null folder name is not equal to string.Empty and
			// is kept as is.
			_cameraFolderName = device.CameraFolderName == string.Empty ? device.CameraName : device.CameraFolderName;
			_deviceId = device.DeviceId;
		}

		public string CameraFolderName
		{
			get { return _cameraFolderName; }
			set
			{
				_cameraFolderName = value;
				ValidateCameraFolderName(_cameraFolderName);
			}
		}

		public string DeviceId
		{
			get { return _deviceId; }
			set { _deviceId = value; }
		}

		private void ValidateCameraFolderName(string cameraFolderName)
		{
			var propertyName = "CameraFolderName";
			ICollection<string> validationErrorsForProperty;
			bool folderNameValid = ValidateDirectoryName(cameraFolderName, propertyName, out validationErrorsForProperty);
			// A failing name replaces any earlier list and raises the event on every such
			// assignment; a passing name raises it only when errors were stored before, so
			// repeated valid assignments raise nothing.
			if (folderNameValid == false)
			{
				_validationErrors[propertyName] = validationErrorsForProperty;
				FireErrorsChanged(propertyName);
			}
			else if (_validationErrors.ContainsKey(propertyName))
			{
				_validationErrors.Remove(propertyName);
				FireErrorsChanged(propertyName);
			}
		}

		public bool ValidateDirectoryName(string directoryName, string propertyName, out ICollection<string> validationErrorsForProperty)
		{
			validationErrorsForProperty = new List<string>();
			if (string.IsNullOrEmpty(directoryName))
			{
				validationErrorsForProperty.Add(
				   "Camera folder name can't be empty");
			}

			// Spaces here only separate the characters in the message text; stripping them leaves
			// nine forbidden characters, and each one found adds its own copy of the same message,
			// so "a:b*c" yields two identical entries.
			string invalidPathChars = "\\ / : * ? \" < > |";
			var invalidcharacters = invalidPathChars.Replace(" ", "").ToCharArray();
			foreach (var c in invalidcharacters)
			{
				if (directoryName.Contains(c))
				{
					validationErrorsForProperty.Add(
                       string.Format("Camera folder name can't contain any of the following characters: {0}",
						invalidPathChars));
				}
			}
			if (directoryName.EndsWith("."))
			{
				validationErrorsForProperty.Add(
						"Camera folder name cannot end with a \".\"");
			}

			// Uniqueness is asked of the connected-cameras file, passing this view model's device
			// id along with the candidate name.
			if (Builder.ConnectedCamerasFile.IsUniqueFolderName(_deviceId, directoryName) == false)
			{
				validationErrorsForProperty.Add(
						"Camera folder name already exists");
			}

			// True only when no rule above added a message.
			return validationErrorsForProperty.Count == 0;
		}

        private string _cameraFolderName = string.Empty;
		private string _deviceId = string.Empty;

		#region INotifyDataErrorInfo Members

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		public void FireErrorsChanged(string propertyName)
		{
			if (ErrorsChanged != null)
				ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Returns null rather than an empty collection for an empty property name or a property
		/// with no stored errors.
		/// </summary>
		public System.Collections.IEnumerable GetErrors(string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName) ||
			  !_validationErrors.ContainsKey(propertyName))
				return null;

			return _validationErrors[propertyName];
		}

		/// <summary>
		/// Stays accurate because a valid assignment removes the property's entry instead of
		/// storing an empty list.
		/// </summary>
		public bool HasErrors
		{
			get { return _validationErrors.Count > 0; }
		}

		#endregion

		#region Data Validation

		// Holds the list of validation errors for each validated property
		// on the entity. The name of the property is the key into the
		// dictionary of validation errors.
		public Dictionary<string, ICollection<string>> _validationErrors =
		  new Dictionary<string, ICollection<string>>();

		#endregion // Data Validation
	}
}
