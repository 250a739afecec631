/*
 * Lets callers choose passive or active FTP mode through a WebClient subclass, and runs a survey
 * sync job. Sync returns true early if either of two checks passes. Otherwise, when any survey
 * interface flag is set, it uploads survey files. When the GuestRevu flag is set it also downloads
 * survey files and imports each CSV row in the Surveys folder as a survey record, renaming each
 * finished file to .done.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace FTPClient
{
	public class MyWebClient : WebClient
	{
		//A private member to hold the value of usePassive
		private bool mUsePassive;
		//And a public property that we can set
		public bool UsePassive
		{
			get
			{
				return mUsePassive;
			}
			set
			{
				mUsePassive = value;
			}
		}
		/// <summary>
		/// Holds the most recent request; each GetWebRequest call replaces it.
		/// </summary>
		private FtpWebRequest req;
		//Override the web request function and replace the low-level FTP connection
		//With our request that has had the UsePassive property set
		protected override WebRequest GetWebRequest(Uri address)
		{
			// The address must be an ftp URI; for other schemes the base returns a different
			// request type and the cast throws InvalidCastException.
			req = (FtpWebRequest)base.GetWebRequest(address);
			// UsePassive is read when a request is created, so changing it only affects later
			// requests.
			req.UsePassive = mUsePassive;
			return req;
		}
	}
	public class SyncSurveys
	{
		public static async System.Threading.Tasks.Task<bool> Sync()
		{
			try
			{
				// These early exits report success without doing any work.
				if (BelraBex.SdlCache.IsSymDSSlave()) { return true; }
				if(Infrastructure.Common.Utilities.Methods.IsLordaliaPC()) { return true; }

				// Any single flag is enough to start the upload; each flag is then passed on
				// separately, with false as the fourth argument.
				if (BelraBex.SdlCache.Interfaces.GuestRevuActive || BelraBex.SdlCache.Interfaces.MajesticActive || BelraBex.SdlCache.Interfaces.RevinateActive || BelraBex.SdlCache.Interfaces.EverlyticActive || BelraBex.SdlCache.Interfaces.TorqueActive || BelraBex.SdlCache.Interfaces.ActiveCampaignActive)
				{
					try
					{
						await FTPClient.UploadSurveyFiles(BelraBex.SdlCache.Interfaces.GuestRevuActive, BelraBex.SdlCache.Interfaces.GuestRevuManual, BelraBex.SdlCache.Interfaces.MajesticActive, false, BelraBex.SdlCache.Interfaces.RevinateActive, BelraBex.SdlCache.Interfaces.EverlyticActive, BelraBex.SdlCache.Interfaces.TorqueActive, BelraBex.SdlCache.Interfaces.ActiveCampaignActive);
						
						if(BelraBex.SdlCache.Interfaces.GuestRevuActive )
						{
							//download  new survey hc files from intellimetrixx
							FTPClient.DownloadIntelliMetrixxSurveyFiles(BelraBex.SdlCache.ActiveVenue.VenueID,  BelraBex.SdlCache.Interfaces.GuestRevuActive);

							DirectoryInfo di = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Surveys"));
							// Only .csv files are picked up, so files already renamed to .done are
							// not read again.
							foreach (System.IO.FileInfo fi in di.GetFiles("*.csv"))
							{
								try
								{
									using (var sr = new StreamReader(fi.FullName))
									{

										var line = sr.ReadLine();

										// Reading stops at end of file or at the first blank line,
										// so any rows after a blank line are ignored.
										while (line != null && line.Trim() != "")
										{
											var arr = line.Split(',');

											Infrastructure.Common.Structs.Survey survey;
											survey = new Infrastructure.Common.Structs.Survey();
											try
											{
											// The first field is split on underscores and parts 0,
											// 2 and 4 are used, e.g. "12_a_34_b_56" gives VenueID
											// 12, ContactID 34, ReservationID 56.
											var arr1 = arr[0].Split('_');
											survey.VenueID = Convert.ToInt32(arr1[0]);
											survey.ContactID = Convert.ToInt32(arr1[2]);
											survey.ReservationID = Convert.ToInt32(arr1[4]);
											survey.Link = arr[1];
											survey.CompletedDate = DateTime.ParseExact(arr[2], "yyyyMMddHHmmss", null);
											// An empty result field is stored as -1.
											survey.Result1 = Convert.ToInt32(string.IsNullOrEmpty(arr[3]) ? "-1" : arr[3]);
											survey.Result2 = Convert.ToInt32(string.IsNullOrEmpty(arr[4]) ? "-1" : arr[4]);
											survey.Result3 = Convert.ToInt32(string.IsNullOrEmpty(arr[5]) ? "-1" : arr[5]);
											survey.Source = "GuestRevu";
											}
											catch (Exception exRow)
											{
												Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.VenueError, "", exRow);
												// The next line must be read before continue, or the
												// loop would parse the same bad row forever.
												line = await sr.ReadLineAsync();
												continue;
											}

											await BelraBex.SdlContact.AddSurvey(survey);

											line = await sr.ReadLineAsync();
										}
									}

									// The file is renamed to .done only after every row was
									// read; malformed rows are logged and skipped, but a failing
									// store leaves it as .csv, so rows before it are added again
									// on the next run.
									File.Move(fi.FullName, fi.FullName.Replace(".csv", ".done"));

								}
								catch (Exception ex)
								{
									// A failure here leaves this file as .csv and moves on to the
									// next file.
									Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.VenueError, "", ex);
								}
							}
						}
					}
					catch (Exception ex)
					{
						Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.VenueError, "", ex);
					}
				}

				// True is returned whenever the outer block finishes, even if an inner error was
				// only logged.
				return true;
			}
			catch (Exception ex1)
			{
				Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.VenueError, "", ex1);
			}

			try
			{
				Thread.CurrentThread.Abort();
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
			}
			catch (Exception ex2)
			{
				Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.VenueError, "", ex2);
			}

			return false;
		}
	}
}
