/*
 * Captures the screen as bytes, optionally shows a progress popup, then uploads the image in a
 * coroutine and reports the resulting link or error through popups. TakeAndShareScreenshot starts
 * AppScreenshotUpload. That coroutine waits for the end of frame, calls the synchronous Upload,
 * reads the decoded JSON status and link, and always hands both to the callback. Upload installs a
 * process-wide certificate validation callback before posting the base64 image.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Net.Security;
using Game.UI.Popups;
using UnityEngine;

namespace Game.Services.Platform
{
	public class ScreenshotSharing
	{
		// Needed to do the screen shot upload to imgur.com
		private static string APE = "YOUR_MASHAPE_KEY";
		private static string IMGUR = "YOUR_IMGUR_CLIENT_ID";

		public bool CanShareScreenshot()
		{
			return true;
		}

		public void TakeAndShareScreenshot(bool showUI)
		{
			var bytes = Game.serv.camera.TakeScreenshot(Screen.width, Screen.height);

			// The popup stays null when showUI is false, so the callback skips Hide.
			OkPopup popup = null;
			if (showUI)
			{
				// Shows the size in kilobytes using integer division; for example, 300000 bytes
				// shows as 292.
				popup = OkPopup.Show(Loc.Get("saveload.upload.step1", "kb", bytes.Length/1024), null);
				popup.SetOkButtonInteractable(false);
			}

			Game.instance.StartCoroutine(AppScreenshotUpload(bytes, (url, err) =>
				{
					if (popup != null)
					{
						OkPopup.Hide(popup);
					}

					if (url != null)
					{
						OkPopup.Show(Loc.Get("saveload.upload.step2", "result", url));
						Application.OpenURL(url);
					}
					else
					{
						OkPopup.Show(Loc.Get("saveload.upload.error", "result", err));
					}
				}));
		}

		private IEnumerator AppScreenshotUpload(byte[] rawImage, System.Action<string, string> callback)
		{
			// Waits one frame and then until the end of the frame before uploading, so the upload
			// starts after the current frame has rendered.
			yield return null;
			yield return new WaitForEndOfFrame();
			
			string link = null;
			string status = null;

			try
			{
				var response = Upload(rawImage);
				var o = response["status"];
				status = (o != null ? o.ToString() : null);
				// The link is read only when the status string equals "200"; otherwise link stays
				// null and the callback shows the error popup with the status.
				if (status == "200")
				{
					link = (response["data"] as Hashtable)["link"] as string;
				}
			}
			catch (System.Exception e)
			{
				Logger.Error("Web exception: " + e);
				// "-1" marks any exception, including a missing "data" entry. The finally block
				// still calls the callback, so the progress popup is hidden.
				status = "-1";
			}
			finally
			{
				callback(link, status);
			}
		}

		private Hashtable Upload(byte[] rawImage)
		{
			// ServicePointManager is static, so this callback applies to every later HTTPS request
			// in the process, not just this upload.
			ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;

			using (var wb = new WebClient())
			{
				string encodedImage = System.Convert.ToBase64String(rawImage);

				wb.Headers.Add("X-Mashape-Key", APE + "Q");
				wb.Headers.Add("Authorization", "Client-ID 1" + IMGUR);

				var data = new System.Collections.Specialized.NameValueCollection()
				{
					{ "image", encodedImage },
					{ "type", "base64" }
				};

				var response = wb.UploadValues("https://imgur-apiv3.p.mashape.com/3/image", data);

				var responseInString = Encoding.UTF8.GetString(response);

				var output = MideTra.Serializer.JSON.JsonDecode(responseInString) as Hashtable;

				return output;
			}
		}

		private static bool MyRemoteCertificateValidationCallback(System.Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
		    // The certificate starts as accepted unless the host name mismatched; any other policy
		    // errors are examined below.
		    bool isOk = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0;
		    if (sslPolicyErrors != SslPolicyErrors.None)
		    {
		        for (int i=0; i<chain.ChainStatus.Length; i++)
		        {
		            // For each chain status other than an unknown revocation status, the chain is
		            // rebuilt with online revocation checks across the entire chain and a
		            // one-minute URL timeout. A failed build rejects the certificate.
		            if (chain.ChainStatus[i].Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.RevocationStatusUnknown)
		            {
		                chain.ChainPolicy.RevocationFlag = System.Security.Cryptography.X509Certificates.X509RevocationFlag.EntireChain;
		                chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.Online;
		                chain.ChainPolicy.UrlRetrievalTimeout = new System.TimeSpan(0, 1, 0);
		                chain.ChainPolicy.VerificationFlags = System.Security.Cryptography.X509Certificates.X509VerificationFlags.NoFlag;
		                bool chainIsValid = chain.Build((System.Security.Cryptography.X509Certificates.X509Certificate2)certificate);
		                if (!chainIsValid)
		                {
		                    isOk = false;
		                }
		            }
		        }
		    }
		    return isOk;
		}
	}
}
