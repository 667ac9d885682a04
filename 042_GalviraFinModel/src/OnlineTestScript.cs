/*
 * Walks through a fixed sequence of authentication dialogs and one TAN-media selection, using the
 * OnlineScript base, so each dialog variant can be tried out by hand. Run issues the prompts
 * strictly one after another. Most steps start from _CreateCredential and then override single
 * fields. The results of GetCredential are ignored, and the chosen medium is only written to the
 * docket. The decoupled prompt runs only when the host supports it. The three embedded Base64
 * constants are decoded into matrix-code challenges for the last three steps.
 */
using System;
using System.Threading;
using Galvira.AppBase;
using Galvira.AuthUI;
using Galvira.Crypto;
using Galvira.FinTS;

namespace Galvira.FinModel
{
	/// <summary>
	/// Script zum Testen der Online-Dialoge
	/// </summary>
	public class OnlineTestScript : OnlineScript
	{
		/// <summary>
		/// Konstruktor
		/// </summary>
		public OnlineTestScript(Model aModel) : base(aModel)
		{
			// The window title comes from the text resources under a fixed key, not from a literal
			// string.
			this.Title = Txt.Get("OnlineTestScript_Title");
		}

		/// <summary>
		/// Gibt True, wenn Script nicht im Hintergrund ausgef&#252;hrt werden kann.
		/// </summary>
		public override bool Modal
		{
			// Returns true unconditionally, so this script always reports that it cannot run in
			// the background.
			get { return true; }
		}

		/// <summary>
		/// F&#252;hrt die Aktion aus.
		/// </summary>
		protected override void Run()
		{
			// The first two steps both feed HHD challenge strings. This one also sets
			// VersionHHDUC, while the next leaves it unset, so the same dialog is shown with and
			// without an explicit version.
			AuthCredential aCred = _CreateCredential();
			aCred.Caption = "HHD 1.4";
			aCred.ChallengeHHDUC = "0418701109487922DE50701500000078143633041,23";
			aCred.VersionHHDUC = "1.4";
			GetCredential(aCred, null);
			

			aCred = _CreateCredential();
			aCred.Caption = "HHD 1.3";
			aCred.ChallengeHHDUC = "280888164844108224966900041,69";
			GetCredential(aCred, null);

			// Built with new rather than _CreateCredential, so none of the TAN defaults apply.
			// Assigning AuthOnly replaces the flags instead of adding to them.
			aCred = new AuthCredential();
			aCred.Flags = AuthCredentialFlags.AuthOnly;
			aCred.Caption = Txt.Get("OnlineTestScript_PromptOnlyCaption");
			aCred.Prompt = Txt.Get("OnlineTestScript_PromptOnlyText"); ;
			GetCredential(aCred, null);

			// This docket entry is written before the media selection, so it appears ahead of the
			// selection result.
			DocketAppend(OnlineDocketIcon.SendRecv, "SMS-TAN Testlauf");

			// Two sample media of class "M". The first is active and has only a masked number, and
			// the second is available and has a plain number, so both display forms can be checked
			// in the list.
			FinTanMedia[] aMedia = new FinTanMedia[2];
			FinTanMedia aSel = new FinTanMedia();
			aSel.TanMediaClass = "M";
			aSel.TanMediaStatus = FinTanMediaStatus.Active;
			aSel.TanMediaName = "Handy 1";
			aSel.MobilePhoneNumberMasked = "*********4321";
			aMedia[0] = aSel;
			aSel = new FinTanMedia();
			aSel.TanMediaClass = "M";
			aSel.TanMediaStatus = FinTanMediaStatus.Available;
			aSel.TanMediaName = "Handy 2";
			aSel.MobilePhoneNumber = "0178/12345678";
			aMedia[1] = aSel;

			string sHeading = Txt.Get("OnlineTanMediaFormFinTS_Heading");
			string sPrompt = Txt.Format("OnlineTanMediaFormFinTS_Prompt", "DummyContact");
			FinTanMedia oSelected;

			// aMedia[1] is passed as the preselected item. The returned object is cast back to
			// FinTanMedia.
			oSelected = (FinTanMedia)SelectObject(
				null,
				sHeading,
				sPrompt,
				aMedia[1],
				aMedia);

			// A null result is treated as a cancelled selection; otherwise the chosen medium's
			// name goes to the docket.
			if (oSelected == null)
			{
				DocketAppend(OnlineDocketIcon.Info, "Abgebrochen");
			}
			else
			{
				DocketAppend(OnlineDocketIcon.Info, oSelected.TanMediaName);
			}

			DocketAppend(OnlineDocketIcon.Info, "Bitte geben Sie die SMS TAN ein.");

			// The flags start as TanOnly and ShowCli is ORed in below, so both stay set. With
			// SecretMinLength and SecretMaxLength both 6, the entry must be exactly six characters
			// long.
			aCred = _CreateCredential();
			aCred.Flags = AuthCredentialFlags.TanOnly;
			aCred.SecretLabel = Txt.Get("OnlineTestScript_TanLabel");
			aCred.SecretMinLength = 6;
			aCred.SecretMaxLength = 6;
			aCred.Flags |= AuthCredentialFlags.ShowCli;
			aCred.Caption = "smsTAN";
			aCred.Prompt = "Bitte geben Sie die SMS TAN ein. Eingabe ist auf Min = Max = 6 Zeichen beschr\u00e4nkt.";
			GetCredential(aCred, null);


			// A fresh credential whose flags are replaced entirely by EditUrl, EditUserName and
			// ShowSave, so TanOnly is not set here. The user name is preset and limited to 30
			// characters, and the save option comes with a disclaimer text.
			aCred = new AuthCredential();
			aCred.Caption = Txt.Get("OnlineTestScript_SimplePinCaption");
			aCred.Prompt = Txt.Get("OnlineTestScript_SimplePinPrompt");
			aCred.UserNameLabel = Txt.Get("OnlineTestScript_UserNameLabel");
			aCred.UserNameValue = "GALVIRA";
			aCred.UserNameMaxLength = 30;
			aCred.Flags = AuthCredentialFlags.EditUrl | AuthCredentialFlags.EditUserName | AuthCredentialFlags.ShowSave;
			aCred.SaveOption = Txt.Get("OnlineTestScript_SimplePinSaveOption");
			aCred.SaveOptionDisclaimer = Txt.Get("OnlineTestScript_SimplePinDisclaimer");
			aCred.SecretLabel = "Online-Banking-PIN";
			GetCredential(aCred, null);


			// A plain TAN prompt that keeps all defaults from _CreateCredential except the caption
			// and prompt texts.
			aCred = _CreateCredential();
			aCred.Caption = Txt.Get("OnlineTestScript_SimpleTanCaption");
			aCred.Prompt = Txt.Get("OnlineTestScript_SimpleTanPrompt");

			GetCredential(aCred, null);

			// The whole decoupled step is skipped when the host reports no support for decoupled
			// prompts.
			if (this.SupportsDecoupledPrompt)
			{
				aCred = new AuthCredential();
				aCred.Caption = Txt.Get("OnlineTestScript_DecoupledCaption");
				aCred.Prompt = Txt.Get("OnlineTestScript_DecoupledPrompt");
				aCred.Flags = AuthCredentialFlags.AuthOnly;
			
				// The event starts unset. The callback given to StartDecoupledPrompt sets it, and
				// WaitOne returns after at most 10000 ms whether or not it was set.
				// FinishDecoupledPrompt is then called in either case, after a cancel or after the
				// timeout.
				ManualResetEvent oCancelEvent = new ManualResetEvent(false);
				StartDecoupledPrompt(aCred, null, () => oCancelEvent.Set());
				oCancelEvent.WaitOne(10000);
				FinishDecoupledPrompt();
			}


			// Convert.FromBase64String turns the embedded constant into the image bytes. It throws
			// a FormatException if the text is not valid Base64. An alternate link is also set for
			// this photoTAN challenge.
			aCred = _CreateCredential();
			aCred.Caption = "photoTAN Test";
			aCred.ChallengeMatrixCode = Convert.FromBase64String(IMAGE);
			aCred.ChallengeAlternateLink = new Uri("https://galvira.com/");
			GetCredential(aCred, null);


			// An AuthMethod with AuthType "PHOTO_OTP" is attached, together with a TanMediaName,
			// so the dialog has a method and a medium to show next to the matrix code.
			AuthMethod oMethod = new AuthMethod();
			oMethod.AuthType = "PHOTO_OTP";
			oMethod.Name = "activeTAN";
			aCred = _CreateCredential();
			aCred.Caption = "activeTAN Test";
			aCred.ChallengeMatrixCode = Convert.FromBase64String(ACTIVETANCODE);
			aCred.Method = oMethod;
			aCred.TanMediaName = "activeTAN-App XX01-2345-6789";
			GetCredential(aCred, null);


			// The last step shows a bare matrix-code challenge with no method or medium attached.
			aCred = _CreateCredential();
			aCred.Caption = "QR Code Test";
			aCred.ChallengeMatrixCode = Convert.FromBase64String(QRCODE);
			GetCredential(aCred, null);
		}

		/// <summary>
		/// Erzeugt ein Credential f&#252;r die TAN-Eingabe.
		/// </summary>
		/// <returns>Ein AuthCredential Objekt.</returns>		
		private AuthCredential _CreateCredential()
		{
			// Each call returns a new instance, so the fields a step changes never carry over to
			// the next step. The defaults are TanOnly, the resource prompt and the label "TAN".
			return new AuthCredential()
			{
				Flags = AuthCredentialFlags.TanOnly,
				Prompt = Txt.Get("OnlineTestScript_Prompt"),
				SecretLabel = "TAN"
			};
		}

		#region Bilder

		/// <summary>
		/// Base64 image data, decoded in Run for the photoTAN step.
		/// </summary>
		private const string IMAGE =
			"iVBORw0KGgoAAAANSUhEUgAAANYAAADWCAYAAACt43wuAAAM1klEQVR42u2drVIdWRSFEYgIBCLiCh4gAhHBgyEiIvBIHiECwSNERI7NO0RERCARyJ7c1FA1lUkzs4Zv9enb+RZ1qmYucHrnnLtq373YP0eTEALHkUcghMQSQmIJIbGEEBJLCIklhMQSQkgsISSWEBJLCCGxhJBYQkgsIcQAYt3f309XV1fTxcXF9OrVq+no6MjlOqh1fn4+vXv3bvr69es6iHV3dzftdjsvx7WJdXp6Ot3e3o4l1p5UXoZri+ul5Dp6yce/s7MzL8G1Wc/17du35Ym1j6m8ANeW1+Xl5fLE2gsVHr5r64LG4sQ6Pj728F2bX4sTy0N3SSyJ5XJJLJdLYrlcEktiuVybItZeRby+vp4eHh7M0BSL4vHxcbq5uZlOTk62R6w9qYQYiT25NkcsPZVYg+faHLGEWAMklhASS2IJibVJYv3xxzSdne3tmqbdbpo+ffqXb8z+QvqA0M7vX2ffv76fyrT7/vVp+oQ+dnb/mY3Sn0/tnNt/9vXytUisEE+H+7T2h/zsN2Z/IX1AaOdfb6anr/2binzs7P4zG6U/n9o5t//s6+VrkVixPf9cz35j9hfSB6QH/s8v8rGz+89slP58aufc/rOvl69FYumx9Fh6rHXEWPtDfTrcjx//5Ruzv5A+II+x9m+ipzfTx+kj+tjZ/Wc2Sn8+tXNu/9nXy9cisYRQFeQNxNShVA2DDErVsLo6mtoZqnyx+jp3L4z4KrGw2CKMsdJYJ445wtiiHmumdoYxUxzLzt0LE8pKLE7tyVTBVJ2LVbJQDauro6mdocoXq69z98KIrxJLj6XH0mMtHGMh6lCqhkEGpWpYXR1N7QxVvlh9nbsXRnyVWEKoCq6YWHFOWqqGQapjrHpBOXupChe/DuUcpvcrscqI/8KfxhZQDBfHEFAGRBrTxK9DGRzp/UqstotPc9JSNQxSHWPVC8rZS1W4+HUo5zC9X4mlx9Jj6bEOM8aKctJSNQxSHWPVC8rZS1W4+HUo5zC9X4klhKrgCgyE1La2ysfJamFOHZXrSKmFqQoKJYOm5yCxoNilHTNxQUqYoUBljlCxVxpTQqk16TlILEhta6t8nKwW5tRRuY6UWpiqoFAyaF6RrcfSY+mx9FiVGAtQ29oqHyerhTl1VK4jpRamKiiUDJqeg8QSQlWwkN2+sn50ccVr2yCqojnN/YPUXfLvl6qCSYi1su4+cf1Q2yCqPizNpIBiZQrGWLFh6+pHF1e89hvkMRXNae4fpO5iH+1UBfVYeiw91ipirDX1o4srXtsGURXNae4fpO6SMZaqoBCqgoM9FjS9YpBYhaltlJ1Yn8M0h3PUdBWJlX00p7oftbsBUbELZSfWNSrNiBnVq15iZWIS1a+v37+OUdsoO7E+h2kO56jpKhJLj6XH0mMtGmMR0ysGiVWY2kbZifU5THM4R01XkVhCqAriBlIpclhu4ahZvdQMZagi+FBUQYlFfaZuTw4cNfmQmkgJ1VcdSowlsSgVqD3rdtSsXmqGMlQRfCiqoMTSY+mx9FjLxlhEihyWWzhqVi81QxmqCD4UVVBiCaEquAIDoT57lBqWqoJYriPVV5A657Iq21YRJRbUtYiKLdIYC8scobo0UedcjnHbMZnEgvrsUWpYqgpiuY5UX0HqnMuqbD23UI+lx9Jj6bEW6yvY7jf4XIyVqIJYriPVV5A657Iq21YRJZYQqoILThuh1CRI5YvFtkGVvKP6+2E5ipAsKLGgz/jtmCkOXQbVRY3qloRlfEBBlsSCVKm2yheLbYMqeUf198NyFCFZUGLpsfRYeqwFp41QahKk8sVi26BK3lH9/bAcRUgWlFhCqAryFcTtSltKRaxPOaHsgSp/MVWTOh9VwTAWKdctUTFZvWc8ZQ9UR4XFiNT5GGOF6lm50pZSEetTTih7oMpfTNWkzkdVUI+lx9JjLRpjNWcHU7l2w6acUPZAlb+Yqkmdj6qgEKqCy3ksqjJ31CzgcJ9YBS2rdpQ9wyq7rSDOYgWs29CwIIixvx0DUfYMq5OzHitTt7D+eMNkO8b+tmpH2TOsstsKYj2WHkuPtWiMhVTmjpoFHO4Tq6Bl1Y6yZ1hltxXEQqgKrpdYVL/BQblwoyp5oePE7KdyLyUWBap706DMglF1UdBxYvZTmSwSizsZpt/goFy4UZW80HFi9lO5lxJLj6XH0mOtPMYi+g0OyoUbVckLHSdmP5V7KbGEUBVczkCsYhSamlEX86CZxfHPD8rli9XL8vk40ZEKCspdl9oxFmbnoMyIOBYsn48ziCkZq9wnsK0KYnYOyuWL1cv6+eix9Fh6LD3WUjOI2zN562IeNLM4/vlBuXyxelk+H1VBIVQFlyPWsMrW8pSQ/gEx8mK90tlcwTHEGlYnVO653j8gJlir142ZeTGGWMMqW8tTQvoHxMiL9UpncwX1WHosPdamYqwhla3lKSH9A2LkxXqls7mCqoJCVXC9xBrUxy/eB1IFh6mXg/oHxucgsSADB3VFiveBYqxhseCgbkzxOUgsyMBBffzifSBVcJh6Oah/YHwOEkuPpcfSY607xhrQxy/eB1IFh6mXg/oHxucgsVQFhargaokVV5JSfe1SNSzdn1Ln0hQ/Sr1sq46QGukMYijmwLoEpbFFuj8V66QJE1Qs2I7hoNjOiY6QSob1tUvVsPhgIXUuTfGj1Mu26gipkc4g1mPpsfRYy8ZYUSUp1dcuVcP+R4yFqHNpih+lXrZVR0iNdAaxEKqCC/8dK+kjV54GUlfPoMrZeJ92DmS7T6OqYDfzot1bvR6LQHVI8T7tjJJ21ytjrG6uYHsaSF09gypn433aOZDtPo2qgnosPZYe6+ByBdvTQOrqGVQ5G+/TzoFs92lUFVQVFKqC6502Qk0VGaR6tVVQbIpKej7lqS6UWvvbEyueHFie6IjFBOWYEutJn55PuUc+Ffv+9sSKZ92WZxBjKlZZBcWmqKTnU57qQqm1eiw9lh5Lj9WJsaJZt+UZxJiKVVZBsSkq6fmUp7pQaq2qoBCqguslFtYfD8q1W1v/vXYuHzVtJL5fZxB3gXUbgjIX1tbNqJ0ZQfVuj+/XiY5tFw/1x4Ny7dbWf6+dy0dNG4nv1xnEeiw9lh7rIGMspD8elGu3tv577Vw+atpIfL/OIBZCVXC8gVROXbg/1h+P6ptXVsnaFdnDcholFvMhn5qsiHUboroQlWOOdn3bsAwRicXIUtQsYKw/HtU3r62SlSuyh+U0Siw9lh5Lj7VsjEXk1IX7Y/3xqL55ZZWsXZE9LKdRYgmhKogbiFXyQjN8R/U5HDbDF5IXKZUPe8DvTiysLgqaiDiqa9SwiYhQsEbFTNgDfndiYZW80AzfUX0Oh83wxfr1MSof9gA9lh5Lj6XHqsRYSCUvNMN3VJ/DYTN8IXmRUvmwB6gKCqEquJgqiFXyUmrYqNzCVLQrq3ztPoTY/RpjdXuQY7HFqEyNNAQqx0ztrk7Y/aoKdqdmYGrYqNzCVLQrq3ztPoTY/eqx9Fh6LD3WYqogVslLqWGjcgtT0a6s8rX7EGL3qyoohKrgYgZi0z3CB1AVwanaSaltWEVwe6oIdMH2FQyB9UoPH0DVV6WxIxW7YPVV7R7t0AXbpSneH5ruET6AqghO1U5KbcMqgttTRbDcP/sK6rH0WHqsNcRYyHSP8AFURXCqdlJqG1YR3J4qAl2wfQWFUBVcMbFSNS9V56icvWf+bodU/kL7t/siYiqoxCoTK42N0liHyoCYM5+qo4L2b3eZwmJKiVUmVqrmpeoclbM3e+BQ5S+0f7svIqaCSiw9lh5Lj3WYMVai5qXqHJWz90wMhFT+Qvu3+yJiKqjEUhUUqoLjs9upqRPlfoOY+lfu10eprO1KauofbK5g+Bk/jSHa3ZuwWKrc/YiKWdt1adQ/2MyLUJVKVa92v0FM/Sv366NU1nYlNfUPNldQj6XH0mMtG2MhUyfK/QYx9a/cr49SWduV1NQ/2FxBIVQFJZaQWBJLCIklhMTCDHx4ePBWxVA8Pj5uj1jX19ferBiKm5ub7RHr+Pj4B7n0XGKEp9qT6uTkZHvEcrkOcUksl0tiuVwSS2K5hq3Pnz9LLJfruTfnE1Ge/vvn99LT937+/tzPb5JYe5XPN43rv7wxf/X/f3/9v7z2q+9tklgXFxe+cVybJtb5+fnyxLq6uvKN44o/Cv5MkDnC/Orj39IfBS8vL5cn1v39/bTb7XzjuDa5Tk9Ppy9fvixPrD3u7u68BNcm1+3t7cuSfV+aLrIn1+vXr70M12Y81YcPH16eRU/kYu0/Fr5//356+/ataqHrINebN29+xFQv+fiHE0sIIbGEkFhCSCwhhMQSQmIJIbGEkFhCCIklhMQSQmIJISSWEBJLCIklhHgR/gTBp/Zl12y7cwAAAABJRU5ErkJggg==";
		/// <summary>
		/// Base64 image data, decoded in Run for the QR code step.
		/// </summary>
		private const string QRCODE =
			"iVBORw0KGgoAAAANSUhEUgAAAJYAAACWAQAAAAAUekxPAAABUklEQVR42tWWsW7DMAxEufGXtVEbf5lDAfaOcpoA3XweWsFOoidAUnjkSda/2pf9ebbNvJYti+3JjsiyO3N74y1nR2WYGj93lM3AI2xHnvYMQwyMMegnWPMpi2JQ33G5yyhLvtqHbncZWxY0X17xkVd32Wie+CpjNlmIrHwv3+hF4d2zZ4X15CQZlsJHiwyCIx3XqE7tQ2V9Vqi1ZsBFxvTJK5M2lRJZMaKc3lGG1F1lgQcyZe8ZdJFhZgeFQ7AYj0YSW1N9iIVzy64yzLujxyawhsnsaI0Q0GE5KrIeb8C+uRi3LbKk6pNEfcZlRgzhjQXz9o37LMceaDjBs0Vkc6TQZicnkUgiY9tIbRDW4qyhMNo+dpp1HXstspwjgCa2eCiXq2xKr18xOGfKA+y6jMQTjB3sGdZzPEdiPbbNv8/Ll8zmjIcZxpRi/2h+l/2/O/A3Fkvfz2UAJ7oAAAAASUVORK5CYII=";
		/// <summary>
		/// Base64 image data, decoded in Run for the activeTAN step.
		/// </summary>
		private const string ACTIVETANCODE =
			"iVBORw0KGgoAAAANSUhEUgAAASgAAAEoCAIAAABkZftOAAAFrElEQVR42u3awXHDMAxFQfbftFKDJ4KAD+47e2KbwjIH+DySPu84Agk8CTxJ4EngSQJPAk8SeBJ4ksCTwJPAkwSeBJ4k8CTwJIEngScJPAk8CTxJ4EngSQJPAk8SeBJ4ksCTwJPAkwSeBN7vbxDSW9+r6zzfOv9pfydlHsADDzzwwAMPPPDAAw888MADDzzwwAMPPPDAAw888LbAa1tcGtxXz/+tz58yD+CBBx544IEHHnjggQceeOCBBx544IEHHnjggQceeLfCqx6s6gV61+I+5QcDW+cBPPDAAw888MADDzzwwAMPPPDAAw888MADDzzwwAMPvG8POv19bzsH8MADDzzwwAMPPPDAAw888MADDzzwwAMPPPDAAw888CxMJ31fFxB44IEHHnjggQceeOCBBx544IEHHnjggQceeOCBBx54lYOYchGMe5DFC3fzAB544IEHHnjggQceeOCBBx544IEHHnjggQeegwYPvDvgTSsF6tbXp8wDeOCBBx54Xg8eeOCBBx54Xg8eeAYdPPDA83rwwAMDvC3w9M1Cv3qwpi2+45+7IwAPPPDAAw88gQceeOCBB57AAw888MADT+CpGV7KQvy2z1MNMn3RDx544IEHHnjggQceeOAZdPDAA8/nAQ88gw4eeOD5POBthzdt0Zz+ILs+ZzXglIsSPPDAAw888MADDzzwwAMPPPDAAw888MADDzzwwANvC7yUQbltUd71vaZdZG3/SMADDzzwwAMPPPDAAw888MADDzzwwAMPPPDAAw888IYu0KctQFMWtemL+5SLDDzwwAMPPPDAAw888MADDzzwwAMPPPDAAw888MADbzu86i9WvajtWhCnLLhTFujggQceeOCBBx544IEHHnjggQceeOCBBx544IEHHnjg7QLZBWzawE1biE+bN/DAAw888MADDzzwwAMPPPDAAw888MADDzzwwAMPvC3wUsBXD1z6oKe8HjzwwAMPPPDAAw888MADDzzwwAMPPPDAAw888MADD7yawUoHmT5Y6eCr/w544IEHHnjggQceeOCBBx544IEHHnjggQceeOCBB14avGmDOO2BnWFNA7n2ogcPPPDAAw888MADDzzwwAMPPPDAAw888MADDzzwwAuDlw64a4BSLoguwF3AwAMPPPDAAw888MADDzzwwAMPPPDAAw888MADDzzwtsDbuvBNWeinnOe0cwAPPPDAAw888MADDzzwwAMPPPDAAw888MADDzzwwNsO760HnLJovu2cqy+yFJDggQceeOCBBx544IEHHnjggQceeOCBBx544IEHHnhp8FIAnGFVn8MJ6QkJPPDAAw888MADDzzwwAMPPPDAAw888MADDzzwwAOvG156KYCnwZt2/tct0MEDDzzwwAMPPPDAA0/ggQceeOCBBx544IEHHnjgfTRY0xbQ1Q/4hDftPMdd6OCBBx54BgU88MADDzzwwAMPPPDAAw888JwneOCBB95QeNMW4rf9AKBrkd11AYEHHnjggQceeOCBBx544IEHHnjggQceeOCBBx544IH3vwefssDt+l5di++U75VyEYMHHnjggQceeOCBBx544IEHHnjggQceeOCBBx544IE3+/N0Lb5jBjTkeYEHHnjggQceeOCBBx544IEHHnjggQceeOCBBx544IG3a4FefQ5di/KU83yaAg888MADDzzwwAMPPPDAAw888MADDzzwwAMPPPDAS4OXchGkvG81sK0XH3jggQceeOCBBx544IEHHnjggQceeOCBBx544IEH3q3wpnXbxZF+AVX/YAA88MADDzzwwAMPPPDAAw888MADDzzwwAMPPPDAA287PEngSeBJ4EkCTwJPEngSeJLAk8CTBJ4EngSeJPAk8CSBJ4EnCTwJPEngSeBJ4EkCTwJPEngSeJLAk8CTBJ4EngSeI5DAk67oD3J29NGJDThBAAAAAElFTkSuQmCC";

		#endregion
	}
}
