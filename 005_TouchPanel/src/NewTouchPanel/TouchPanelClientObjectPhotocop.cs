/*
 * Specializes the touch panel client for photocopier control. initFromConfig creates the
 * PhotocopieControl and must run before anything else here uses it. An authorized check-access
 * result opens a session on the controller with a page cap and a colour flag, and the controller's
 * events come back through photocopieEvent. Ending a session saves a passage with the page count,
 * shows it, and forwards an ended event to eventPhotocopie subscribers. Badging again with the
 * session's own badge skips the new access check.
 */
using System;
using System.Net.Sockets;

using QUAMERA;
using MIVENIX;
using MIVENIX.Status;

using TouchPanel;
using DalraNor;

namespace TouchPanel
{
	/// <summary>
	/// Description résumée de TouchPanelClientObjectPhotocop.
	/// </summary>
	public class TouchPanelClientObjectPhotocop : TouchPanelClientObject
	{
		private PhotocopieControl _photocopieControler;
        /// <summary>
        /// Set by endCurrentSession(string) and read by callCheckAccesAsynchrone to skip a new
        /// check for the same badge.
        /// </summary>
        private bool newBadgeIsSameBadge = false; 
        /// <summary>
        /// Page count of the session that ended last; reset to 0 on each new check result.
        /// </summary>
        private int countPhotolastSession = 0;
		private MIVENIX.CheckAccesInfos _currentCASession = null; 

		#region destructeur
        public override void Dispose()
        {
			// Controller disposal errors are swallowed so base.Dispose always runs.
			try
			{
				if(_photocopieControler != null)
					_photocopieControler.Dispose(); 
			}
			catch
			{}
			base.Dispose();
        }

		#endregion

		#region méthodes initForms, initFromConfig
		public override void initFromConfig()
		{
			base.initFromConfig();

			string msg = "Module Phidget non connecté"; 
			
			if (TouchPanelCongig.config.photocopieParams == null)
			{
				TouchPanelCongig.config.photocopieParams = new PhotocopieParams(); 
			}
			
			// An empty DLL folder defaults to the "phidget" folder under the application path.
			if(TouchPanelCongig.config.photocopieParams.phidgetDllDir == "")
			{ 
				TouchPanelCongig.config.photocopieParams.phidgetDllDir = 
					QUAMERAFileNameFunctions.AddToApplicationPath("phidget"); 
			}

			try
			{
				_photocopieControler = new PhotocopieControl(TouchPanelCongig.config.photocopieParams);
				_photocopieControler.newPhoto += new PhotocopieEventHandler(photocopieEvent); 
				_photocopieControler.ended += new PhotocopieEventHandler(photocopieEvent); 
			}
			catch(Exception ex)
			{
				// The server gets the detailed error, while callers only get the fixed message.
				sendMessageToServeur(msg + " : " + ex.Message); 
				// Pour éviter des pb d'initialisation :
				throw new Exception(msg); 
			}
		}


		public void endCurrentSession()
		{
			// This public variant ends the session without checking its state first.
			countPhotolastSession = _photocopieControler.count; 
			_photocopieControler.interdit();
			endSession(countPhotolastSession);
		}

		protected override void endCurrentSession(string newBadge)
		{
            // The badge comparison runs before the closed-state check, so the flag is updated even
            // when no session is open.
            newBadgeIsSameBadge = _photocopieControler.isSameBadge(newBadge); 
			if (_photocopieControler.state == PhotocopieControl.State.closed)
				return;
			countPhotolastSession = _photocopieControler.count; 
			_photocopieControler.interdit();
			endSession(countPhotolastSession);
		}

        protected override void callCheckAccesAsynchrone(SendCheckAccesInfo CAInfo)
        {
            callCheckAccesAsynchrone(CAInfo.badge, CAInfo.readerId, CAInfo.isManuel, CAInfo.isBadgeNumClient);
        }

        protected override void callCheckAccesAsynchrone(string ident, int v_readerID, bool isManual, bool isBadgeNumClient)
        {
            // test si nouveau badge 
            if (!newBadgeIsSameBadge)
            {
        
                // If double button
                if (TouchPanelCongig.config.photocopieParams.couleurAndNoirBlanc)
                {
                    State oldState = programState;
                    // The state reads waitUserReponse only while the modal choice is shown, then
                    // the previous state is restored.
                    programState = State.waitUserReponse; 

                    MessageForm.ChooseResult cr = MessageForm.choose("Photocopies noir et blanc", "Photocopies couleurs");

                    programState = oldState; 

                    // The chosen button picks the black-and-white or colour reader in place of
                    // v_readerID; dismissing the choice starts no check and returns to the waiting
                    // display.
                    switch (cr)
                    {
                        case MessageForm.ChooseResult.one:
                            base.callCheckAccesAsynchrone(ident, TouchPanelCongig.config.photocopieParams.readerIDNoirBlanc, isManual, isBadgeNumClient);
                            break;
                        case MessageForm.ChooseResult.two:
                            base.callCheckAccesAsynchrone(ident, TouchPanelCongig.config.photocopieParams.readerIDCouleur, isManual, isBadgeNumClient);
                            break;
                        case MessageForm.ChooseResult.none:
                            doEventDisplayWaitBadge(); 
                            break; 
                    }
                }
                else
                {
                    base.callCheckAccesAsynchrone(ident, v_readerID, isManual, isBadgeNumClient);
                }
            }
            else
            { 
                // affiche le message normal si demande continue et si pas de photo faites pendant l'appel
                if (countPhotolastSession == 0)
                {
                    doEventDisplayWaitBadge(); 
                }
                setState(State.waitingBadge); 
            }
        }

		protected override void treatCheckAccesResult(MIVENIX.CheckAccesInfos ca)
		{
			try
			{
				countPhotolastSession = 0; 
				_currentCASession = ca; 
				if (ca != null)
				{
					int nMaxPhoto = TouchPanelCongig.config.photocopieParams.maxPhotoBySession; 
					// The lower positive limit wins: with a config of 50, a result of 20 gives 20,
					// a result of 0 gives 50, and a result of 80 gives 50. It is written back
					// before DoOnCheckAccesResult so the displayed value matches.
					if(ca.NPhotosMax > 0 && ca.NPhotosMax < nMaxPhoto)
						nMaxPhoto = ca.NPhotosMax; 
					ca.NPhotosMax = nMaxPhoto; 

					DoOnCheckAccesResult(ca);

					resetlastRefus();


					if (ca.codeRetour == codeAcces.Passage_Autorise )
					{
						try
						{
							int id = 0;
							string badge = ""; 
							if(ca.individu != null)
								id = ca.individu.ID; 
							if(ca.badge != null)
								badge = ca.badge.BadgeLu; 

							// Colour mode is chosen when the result came from the colour reader;
							// the badge falls back to an empty string.
							_photocopieControler.autorise(badge, ca.readerId == TouchPanelCongig.config.photocopieParams.readerIDCouleur, nMaxPhoto); 

							// changement d'état:
							setState(State.inPhotocopie);

						}
						catch
						{
							// If authorizing fails, the state stays unchanged and the success
							// sound still plays.
							MessageForm.Show("Impossible d''ouvrir le relais pour libérer l'accès"); 
						}

						playSound(true);
					}
					else
					{
						playSound(false);
						lastRefus = DateTime.Now;
					}
				}
			}
			finally
			{
				// changement d'état:
				switch (programState)
				{
					// Only states left over from the check return to waitingBadge; inPhotocopie
					// set above is kept.
					case State.checkingAccess:
					case State.checkActionTodo:
						setState(State.waitingBadge);
						break;
				}
			}
		}
		#endregion


		#region Event Passage
		private event PhotocopieEventHandler af;
		public event PhotocopieEventHandler eventPhotocopie
		{
			add 
			{
				af += value;
			}
			remove 
			{
				af -= value;
			}
		}

		public void photocopieEvent(object sender, PhotocopieEventArgs e)
		{
			try
			{
				// Only ended and countChange are handled; countChange is just relayed to
				// subscribers.
				switch(e.eventType)
				{
						
					case PhotocopieEventArgs.EventType.ended:
						endSession(e);
						setState(State.waitingBadge); 
						break; 
					case PhotocopieEventArgs.EventType.countChange:
						doCountChange(e); 
						break;
				}
			}
			catch(Exception ex)
			{
				DisplayClass.DisplayError( ex.Message);
			}
		}

		private void doCountChange(PhotocopieEventArgs e)
		{
			if(af == null)
				return;
			af(this, e); 
		}

		private void endSession(PhotocopieEventArgs e)
		{
			try
			{
				if(e.count > 0 )
				{
					savePassage(e.count);
					MessageForm.ShowFlash(e.count + " photocopies enregistrées",2500); 
				}

				// Because the session is cleared after saving, a second end for the same session
				// saves nothing.
				_currentCASession = null;

				// With no subscriber, the wait display is not refreshed either.
				if(af == null)
					return; 

				// Si des photocopies effectuées : on ne modifie pas le message d'attente ( voir doEventWaitingBadge)
				if(e.count > 0)
				{
					e.eventType = PhotocopieEventArgs.EventType.ended; 
					af(this, e); 
				}
				else
                {
                    doEventDisplayWaitBadge(); 
                }
			}
			catch(Exception ex)
			{
				DisplayClass.DisplayError( ex.Message);
			}
		}

		private void  endSession(int count)
		{
			// Crée un info
			try
			{	
				// Builds an ended event from the controller's page cap and badge with the given
				// count.
				PhotocopieEventArgs ea = new PhotocopieEventArgs(PhotocopieEventArgs.EventType.ended, _photocopieControler.maxPage, count, _photocopieControler.badge);
				ea.count = count; 
				ea.eventType = PhotocopieEventArgs.EventType.ended; 

				ea.count = count ;
			
				endSession(ea);
			}
			catch (Exception ex)
			{
				DisplayClass.DisplayError( ex.Message);
			}		
		}
		#endregion

		#region méthodes sauve passage
		protected void savePassage(int count)
        {
			try
			{
				// Without a current check result nothing is saved; errors only produce a display
				// message.
				if(_currentCASession == null)
					return; 

				MIVENIX.PassageInfos toSave = new PassageInfos(); 
				if(_currentCASession.badge != null)
					toSave.badge = _currentCASession.badge.BadgeLu; 
				if(_currentCASession.individu != null)
					toSave.userID = _currentCASession.individu.ID; 
				toSave.readerID = _currentCASession.readerId;
				toSave.count = count; 

				toSave.jourHeure = ServeurDateTime.getDateTime();
				savePassageDone(toSave,false);
			}
			catch
			{
				DisplayClass.DisplayError( "Erreur d'enregistrement des photocopies");
			}
        }
		#endregion

		public void testPassageBadge()
		{
			// Test helper that opens a colour session for badge "1" with 10 pages, without an
			// access check.
			_photocopieControler.autorise("1", true, 10); 
		}
		
		public void test_AddPhoto()
		{
			_photocopieControler.testAddPhoto(); 
		}

	
		#region constructeur
		/// <summary>
		/// Setup happens in initFromConfig, not here.
		/// </summary>
		public TouchPanelClientObjectPhotocop()
		{
		}
		#endregion

	}
}
