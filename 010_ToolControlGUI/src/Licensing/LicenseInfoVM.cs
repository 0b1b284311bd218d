/*
 * Holds a license being edited, keeps a per-segment view of its installation ID, and loads, saves
 * or serializes it. Setting LicenseInfo rebuilds the Products list, and each path that loads or
 * creates a license re-splits the ID into InstallationIdArray. Saving and XML export first join
 * the array back, validate it and store it on the license, so edits to the segments reach the
 * output. The paste command validates clipboard text and reports failures through PasteError
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Common;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using static ToolControlSystem.LicensingHelper;

namespace ToolControlGUI.Licensing
{
	public class LicenseInfoVM : NotifyPropertyChangedBase
	{
		private LicenseInfo mLicenseInfo = null;
		private string[] mInstallationIdArray = null;
		private string mPasteError = null;

		public LicenseInfo LicenseInfo
		{
			get
			{
				return mLicenseInfo;
			}	// get

			private set
			{
				mLicenseInfo = value;
				List<LicenseProductInfo> list = new List<LicenseProductInfo>();
				// A legacy license gets a synthetic first row built from license-wide fields, so
				// its product list is never empty; its real Products follow.
				if (mLicenseInfo?.IsLegacy ?? false)
				{
					list.Add
					(
						new LicenseProductInfo
						{
							PartNumber = "Legacy",
							Description = "Legacy",
							SupportExpirationDate = mLicenseInfo.ExpirationDate,
							AllowServiceInstallation = true,
							AllowSmartDevices = false,
							AllowCustomerApi = mLicenseInfo.AdvancedFeaturesAllowed,
							NumberOfToolCribInstances = mLicenseInfo.ToolCribInstancesMaximum,	
							NumberOfToolCribSeats = mLicenseInfo.ToolCribInstancesMaximum
						}
					);
				}	// if (mLicenseInfo?.IsLegacy ?? false)

				if (null != mLicenseInfo?.Products)
				{
					list.AddRange(mLicenseInfo.Products);
				}

				// The whole list is replaced on each assignment, so assigning null empties it.
				Products.ClearAndAddRange(list);

				OnPropertyChanged("LicenseInfo");
			}	// set
		}	// LicenseInfo

		public string[] InstallationIdArray
		{
			get
			{
				return mInstallationIdArray;
			}	// get

			private set
			{
				mInstallationIdArray = value;
				OnPropertyChanged("InstallationIdArray");
			}	// set
		}	// InstallationIdArray

		public ObservableCollectionRange<LicenseProductInfo> Products { get; } = 
			new ObservableCollectionRange<LicenseProductInfo>();

		public LicenseInfoVM()
		{
			// CanExecute blocks pasting without a license; the execute path checks again.
			PasteFromClipboardCommand = new SimpleCommand
			{
				ExecuteDelegate = x => { PasteFromClipboardCommandExecute(); },
				CanExecuteDelegate = x => ( null != LicenseInfo )
			};
		}	// constructor

		/// <summary>
		/// Raises the change notification without replacing the license, so bindings reread its
		/// fields.
		/// </summary>
		public void Refresh()
		{
			OnPropertyChanged("LicenseInfo");
		}	// Refresh

		public bool LoadFromFile( string fileName )
		{
			// Cleared first so a missing or unreadable file leaves null rather than the previous
			// license; the return value reports whether a license was read.
			LicenseInfo = null;

			if ( System.IO.File.Exists( fileName ) )
			{
				LicenseInfo = XmlReaderSafe.ReadFromXmlFile<LicenseInfo>( fileName );
			}	// if System.IO.File.Exists(fileName)
			else
			{
				Log.Write( Log.Type.Error, fileName + ": File not found" );
			}

			UpdateInstallationIdArray();

			return ( null != LicenseInfo );
		}	// LoadFromFile

		public void SaveToFile( string fileName )
		{
			if ( null == LicenseInfo )
			{
				throw new ToolControlException( new ConditionInfo( ConditionCodes.NullValue, ConditionLocations.LicenseGetter ) );
			}	// if (null == LicenseInfo)

			// Pushes the edited segments into InstallationId before validating; this throws if the
			// joined ID fails ValidateInstallationId, so nothing is written from a bad ID.
			UpdateInstallationIdFromArray();

			List<string> results = LicenseInfo.Validate();
			// Any validation message aborts the save, with all messages joined one per line.
			if ( 0 < results.Count )
			{
				throw new ToolControlException
				(
					new ConditionInfo( ConditionCodes.InputParametersInvalid, ConditionLocations.LicenseGetter, String.Join( Environment.NewLine, results ) )
				);
			}	// if (0 < results.Count)

			XmlReaderSafe.WriteToXmlFile( LicenseInfo, fileName );
		}	// SaveToFile

		public void New()
		{
			LicenseInfo = new LicenseInfo();

			UpdateInstallationIdArray();
		}	// New

		public string GetXmlString()
		{
			if ( null == LicenseInfo )
			{
				throw new ToolControlException( new ConditionInfo( ConditionCodes.NullValue, ConditionLocations.LicenseGetter ) );
			}   // if (null == LicenseInfo)

			UpdateInstallationIdFromArray();

			return LicenseInfo.ToXmlString();
		}   // GetXmlString

		#region PASTE

		public ICommand PasteFromClipboardCommand { get; }

		public string PasteError
		{
			get
			{
				return mPasteError;
			}	// get

			private set
			{
				mPasteError = value;
				OnPropertyChanged("PasteError");
			}
		}	// PasteError

		private void PasteFromClipboardCommandExecute( )
		{
			Log.Write( "User Input" );

			if ( null == LicenseInfo )
			{
				Log.Write( Log.Type.Error, "License Info is NULL" );
				PasteError = GUIStrings.Error;
				return;
			}

			try
			{
				// Clipboard text is upper-cased, validated and stored; only then is the array
				// re-split, which also clears a previous PasteError.
				UpdateInstallationId( Clipboard.GetText().ToUpperInvariant() );

				UpdateInstallationIdArray();
			}	// try
			catch( ToolControlException exception )
			{
				Log.Write( exception );
				PasteError = exception.Message;
			}	// catch
			catch( Exception exception )
			{
				Log.Write( exception );
				PasteError = GUIStrings.Error;
			}	// catch
		}   // PasteFromClipboardCommandExecute

		private void UpdateInstallationIdArray()
		{
			PasteError = null;

			// Example: "AB12-CD34" becomes two segments; without a license or ID the user gets
			// eight empty segments to fill.
			InstallationIdArray = LicenseInfo?.InstallationId?.Split( new char[ 1 ] { '-' } )
				?? new string[8];
		}	// UpdateInstallationIdArray

		private void UpdateInstallationIdFromArray()
		{
			// Null segments join as empty text, so eight untouched segments give seven dashes
			// alone, which then goes through validation.
			UpdateInstallationId( string.Join( "-", InstallationIdArray ).ToUpperInvariant() );
		}	// UpdateInstallationIdFromArray

		private void UpdateInstallationId( string update )
		{
			List<string> results = ValidateInstallationId( update );
			if ( 0 < results.Count )
			{
				throw new ToolControlException
				(
					new ConditionInfo( ConditionCodes.InputParametersInvalid, ConditionLocations.LicenseGetter, String.Join( Environment.NewLine, results ) )
				);
			}
			// Reached only when validation returned no messages, so a rejected ID never replaces
			// the stored one.
			LicenseInfo.InstallationId = update;
		}	// UpdateInstallationId

		#endregion PASTE
	}	// class LicenseInfoVM
}   // namespace ToolControlGUI.Licensing
