/*
 * Answers reader requests for access checks, balances, reservations and passage counts by building
 * a new CheckAcces for each call and copying its outcome into the returned info objects.
 * checkAcces and savePassageDone configure that CheckAcces, check an individual by ID or a badge
 * by number, record a passage, then go through SetResultFromAccesObj and, for the access or
 * catering service, getCountPassage. The three NotCheck flags live in
 * CheckAccesGeneralParams.generalParams. A technical key badge toggles them in
 * SetResultFromAccesObj, which changes how later checkAcces calls configure their CheckAcces. The
 * check, passage and reservation entry points catch exceptions and report them as a codeAcces
 * value in the result instead of throwing.
 */
using System;
using System.Data;

using QUAMERA;

namespace MIVENIX
{
	public class CheckAccesModule :  DataConnectedMIVENIXAndPhoto, ClientAccesInterface
	{
		/// <summary>
		/// These three properties read and write CheckAccesGeneralParams.generalParams, not this
		/// instance. A toggle made here is therefore seen by anything else reading that shared
		/// object. Within this class, only SetResultFromAccesObj writes them.
		/// </summary>
		private bool NotCheckDroit
		{
			get{ return CheckAccesGeneralParams.generalParams.NotCheckDroit; }
			set{ CheckAccesGeneralParams.generalParams.NotCheckDroit = value; }
		}
		private bool NotCheckAcces
		{
			get{ return CheckAccesGeneralParams.generalParams.NotCheckAcces; }
			set{ CheckAccesGeneralParams.generalParams.NotCheckAcces = value; }
		}
		private bool NotCheckResaObligatoire
		{
			get{ return CheckAccesGeneralParams.generalParams.NotCheckResaObligatoire; }
			set{ CheckAccesGeneralParams.generalParams.NotCheckResaObligatoire = value; }
		}
		/// <summary>
		/// The access-service counter is created by initPassageCompteur, either explicitly or
		/// lazily from getCountPassage. _lecteursIDInCount is handed to every PassageCompteur built
		/// here, and it is null after lazy initialisation.
		/// </summary>
		private PassageCompteur _passageCompteur;
		private System.Collections.Generic.List<int> _lecteursIDInCount;
		/// <summary>
		/// Caches the id/designation rows of the repas table, loaded on the first count. It stays
		/// null if that load fails, and then only the meal designation is missing from counts.
		/// </summary>
		private MIVENIXDataObjectList _repas;

		#region Constructor et initialisation
		
		public CheckAccesModule( DataConnectionMIVENIXAndPhoto v_dataConnection ) : base(v_dataConnection)
		{
			initGeneralParams();
		}

		public CheckAccesModule( DataConnectionMIVENIX v_dataConnection ) : base(v_dataConnection)
		{
			initGeneralParams();
		}

		
		/// <summary>
		/// Loads GeneralParams through this connection. A failure is only written to the console,
		/// so construction still succeeds.
		/// </summary>
		private void initGeneralParams()
		{
			try
			{
				GeneralParams.loadGeneralParams( getDataConnection() );
			}
			catch( Exception e )
			{
				QUAMERAConsole.WriteLine( "Erreur au chargement de 'GeneralsParams' : " + e.Message );
			}
		}
		#endregion

		#region Fonctions d'accès
		/// <summary>
		/// test de l'acces pour un individu
		/// </summary>
		public CheckAccesInfos checkAcces( SendCheckAccesInfo input )
		{
			// Live overload using the current time; the two-argument form lets the caller choose
			// the moment passed to SetJourHeure.
			return this.checkAcces(input, DateTime.Now);
		}
		
		public CheckAccesInfos checkAcces( SendCheckAccesInfo input, DateTime dateTime )
		{
			// Holds the input from the start and is filled at each exit: by printTicketCodeBarre,
			// by SetResultFromAccesObj, or by a catch branch setting codeRetour.
			CheckAccesInfos result = new CheckAccesInfos(input);
               
			try
			{
				// A fresh CheckAcces per call; only the shared NotCheck flags and the manual flag
				// carry configuration in from outside.
				CheckAcces accesObj = new CheckAcces( this.getDataConnection() );
				accesObj.NotCheckAcces = CheckAccesGeneralParams.generalParams.NotCheckAcces;
				accesObj.NotCheckDroit = CheckAccesGeneralParams.generalParams.NotCheckDroit;
				accesObj.NotCheckResaObligatoire = CheckAccesGeneralParams.generalParams.NotCheckResaObligatoire;
				accesObj.isManualPassage = input.isManuel;
				
				accesObj.SetJourHeure( dateTime );
				
				// Zero means no prestation was requested, and setPrestation is then not called.
				if( input.prestation != 0 )
				{
					accesObj.setPrestation( input.prestation );
				}

				// A non-empty badgeOubliPass marks a forgotten-badge passage. checkBadgeOubli
				// checks it against badge and userId, and if it throws, the catch blocks below
				// report it. The badge is then treated as a partial number, though the length test
				// below can set it back to full.
				if( input.badgeOubliPass != "" )
				{
					CheckAcces.checkBadgeOubli( input.badge , input.badgeOubliPass  , input.userId);
					input.isFullBadgeNum = false;
				}
								
				// Ticket requests print a barcode instead of checking. This method creates no
				// passage and computes no counts on this path.
				if( input.ticketBadge ) // Edition du ticket de badge oublié
				{
					result = printTicketCodeBarre( accesObj, input );
				}
				else
				{
					// Badge strings of 8 or more characters count as full numbers. For example,
					// "12345678" sets the flag to true, while "1234567" keeps whatever the caller
					// or the forgotten-badge branch set.
					if( input.badge.Length >= 8 )
					{
						input.isFullBadgeNum = true;
					}

					// A positive userId takes precedence over the badge string.
					if( input.userId > 0 )
					{
						accesObj.CheckIndiv( input.userId, input.readerId );  // vérification individu
					}
					else
					{
						accesObj.CheckBadge( input.badge, input.readerId, input.isFullBadgeNum );  // vérification badge
					}
					// doSavePassage decides whether the outcome is recorded. The forgotten-badge
					// row below is inserted whether or not that passage was saved.
					if( accesObj.doSavePassage() )
					{
						accesObj.CreatePassage();                                // on valide le passage en base
					}

					if( input.badgeOubliPass != "" )
					{
						accesObj.insertNewPassageBadgeOubli();
					}
					
					// Must run after the check so that the individual, balance and code it copies
					// are already set.
					this.SetResultFromAccesObj( accesObj, result );  // renvoi du resultat 
			
					// Counts are only returned for access and catering; for other services the
					// count fields keep their defaults.
					if(	accesObj.service == Service.C_Acces || accesObj.service == Service.C_Restauration )
					{
						CountPassage countPassage;

						if( accesObj.service == Service.C_Acces )
						{
							countPassage = getCountPassage(input.readerId);
						}
						else
						{
							// For catering, the count day is the reserved meal day when access was
							// granted with a reservation. Otherwise it is the day
							// ReservationControl reports for meal reservations, or today if that
							// lookup throws.
							DateTime jour = DateTime.Now;
							if( accesObj.codeRetour == codeAcces.Passage_Autorise )
							{
								jour = accesObj.resaInfos != null ? accesObj.resaInfos.jourReserved : jour;
							}
							else
							{
								try
								{
									jour = ReservationControl.getJourRepasResa( this.getDataConnection() ).jour;
								}
								catch
								{
									jour = DateTime.Now;
								}
							}
							countPassage = getCountPassage(accesObj.service, input.readerId, jour);
						}

						result.countPassageOnReader  = countPassage.countPassageOnReader;
						result.countPassageOnService = countPassage.countPassageOnService;
					}
				}
			}
			catch( AccesException e)
			{
				// The AccesException supplies the refusal code. Its info replaces the message only
				// when non-empty, so any message already in result is kept otherwise.
				result.codeRetour = e.Code;
				if( e.info != "" ) result.message = e.info;
			}
			catch( Exception e )
			{
				// Any other exception becomes Erreur_inconnue, with the exception text as the
				// message.
				result.message = e.Message;
				result.codeRetour = codeAcces.Erreur_inconnue;
			}
			return result;
		}

		/// <summary>
		/// Loads the individual into accesObj.individu, from userId or, when userId is 0, from the
		/// badge, then asks BadgeOubliControl for a ticket code tied to that individual's ID. Only
		/// client badges are accepted. An unknown badge leaves a new empty IndivInfo whose ID is
		/// still passed on. Exceptions propagate, and checkAcces catches them. A Passage_Autorise
		/// code is replaced by Print_codeBarre to mark the printed ticket.
		/// </summary>
		public CheckAccesInfos printTicketCodeBarre( CheckAcces accesObj , SendCheckAccesInfo input)
		{
			CheckAccesInfos ca = new CheckAccesInfos(input);
			string badge_num = "";
			accesObj.individu = new IndivInfo();

			if( input.userId == 0 )
			{
				Badge badge = BadgeControl.getBadge( input.badge , input.isFullBadgeNum , this.getDataConnection() );
				if( badge != null )
				{
					if( badge.Type != BadgeType.BadgeClient )
					{
						throw new AccesException(codeAcces.Badge_Inapplicable);
					}

					badge_num = badge.num.ToString();
					// When the badge carries an individuTableBadge value, that value is passed as
					// the key with the third argument false. Otherwise the badge number itself is
					// passed with true.
					if( badge.individuTableBadge > 0 )
					{
						badge_num = badge.individuTableBadge.ToString();
						accesObj.individu.LoadIndivInfos( this.getDataConnection() , badge_num , false , true );
					}
					else
					{
						accesObj.individu.LoadIndivInfos( this.getDataConnection() , badge_num , true , true );
					}
				}
			}
			else
			{
				accesObj.individu.LoadIndivInfos( getDataConnection() , input.userId.ToString() , false , true );
			}
			ca.codeBarre = BadgeOubliControl.singleton.createBadgeOubliTicket(accesObj.individu.ID);
			
			this.SetResultFromAccesObj( accesObj, ca  );  // renvoi du resultat 

			
			if( accesObj.codeRetour == codeAcces.Passage_Autorise )
			{
				ca.codeRetour = codeAcces.Print_codeBarre;
			}

			return ca;
		}
		/// <summary>
		/// Looks up balances by userId when non-zero, otherwise by badge, then attaches the pending
		/// pre-encaissement count (-1 if counting failed). Exceptions from the lookups are not
		/// caught here.
		/// </summary>
		public IndivInfoSolde getIndivInfoSolde( SendCheckAccesInfo infos )
		{
			IndivInfoSolde iis = null;
			CheckAcces accesObj = new CheckAcces( this.getDataConnection() );

			if( infos.userId != 0 )
			{
				iis = accesObj.getSoldesIndividuID( infos.userId.ToString() , infos.readerId );
			}
			else
			{
				iis = accesObj.getSoldesIndividuBadge( infos.badge , infos.isFullBadgeNum  , infos.readerId );
			}

			iis.NPreEncaissement = this.getNPreEncaissement();
			return iis;
		}

		/// <summary>
		/// For Korrigo enrolment, a badge that is itself Korrigo, or whose owner already holds a
		/// Korrigo badge, is rejected by throwing a plain Exception with a message before any
		/// lookup. Exceptions are not caught here.
		/// </summary>
		public IndivInfoBase getIndivInfos( SendCheckAccesInfo infos )
		{
			IndivInfoBase iib = null;


			if( infos.isKorrigoEnrol )
			{
				this.checkNotKorrigo(infos.badge);
				this.checkHavebadgeKorrigo(infos.badge);
			}
			
			CheckAcces accesObj = new CheckAcces( getDataConnection() );
			if( infos.userId != 0 )
				iib = accesObj.getIndivInfos( infos.userId.ToString() ,false, false ,infos.readerId );
			else
				iib = accesObj.getIndivInfos( infos.badge , true , infos.isFullBadgeNum  ,infos.readerId);
			
			return iib;
		}

		private void checkNotKorrigo( string badge_num )
		{
			// Any BADGE row with this number and korrigo = 1 rejects the enrolment.
			if( SelectInt("select count(*) from BADGE where badge_num = " + DMISQLFormat.toSQL(badge_num) + " and korrigo = 1" ) > 0 )
			{
				throw new Exception("Ce badge est un badge Korrigo et non un badge lycéen");
			}
		}

		private void checkHavebadgeKorrigo(string badge_num)
		{
			// The owner is matched either through badge.individu or through individu.badge, and
			// must also own a row with korrigo = 1. A non-empty result means such a badge exists,
			// and the message quotes that name.
			string nomprenom = SelectString("select  coalesce(nom,' ')||' '|| coalesce(prenom,' ') as nomprenom " + 
				" from badge b " + 
				" join individu i on i.id = b.individu or i.badge = b.badge " + 
				" join badge b2 on b2.individu = i.id and b2.korrigo = 1 " + 
				" where b.badge_num = " + DMISQLFormat.toSQL(badge_num));

			if( nomprenom != "" )
			{
				throw new Exception("Vous ("+nomprenom+") avez déjà enregistré un badge KORRIGO");
			}
		}

		/// <summary>
		/// The balance lookup supplies identity and codeRetour. A catering balance message is added
		/// only when general balance display is on, the individual is known, is not on a forfait,
		/// and the catering account is prepaid. Exceptions become a codeRetour, and the text of a
		/// non-AccesException is dropped.
		/// </summary>
		public IndividuResaInfos getIndividuResaInfos( SendCheckAccesInfo input )
		{
			IndividuResaInfos retour = new IndividuResaInfos();
			retour.individuInfos = new IndivInfoBase();
			try
			{
				if( input.badgeOubliPass != "" )
				{
					CheckAcces.checkBadgeOubli( input.badge , input.badgeOubliPass  , input.userId);
					input.isFullBadgeNum = false;
				}
				
				IndivInfoSolde indivSolde = getIndivInfoSolde( input );
				retour.individuInfos.clone( indivSolde );
				retour.codeRetour = indivSolde.codeRetour;
				if( ReaderBase.displaySoldeGeneral && indivSolde.ID != 0 && !indivSolde.isForfait )
				{
					SoldeService ss = indivSolde.soldeService( Service.C_Restauration , ReaderBase.restaurationComptesSeparesResa );
					if( ss != null && ss.prepaiement  )
					{
						retour.individuInfos.message = "Solde : " + QUAMERAConvert.currencyToString( ss.solde )+ " €"; 
					}
				}

				// Reservations are listed only when access is allowed.
				if( retour.codeRetour == codeAcces.Passage_Autorise )
				{

					// Reservations are PASSAGE rows for this individual whose DATE_REPAS_RESA
					// falls on or after the day of input.dateTime, keeping rows not refused or
					// marked forced.
					DataTable resaSelect = this.Select( "select * from passage p " +
						" where p.DATE_REPAS_RESA >= " + QUAMERAFirebird.ToSQLJour( input.dateTime ) + 
						" and p.individu=" + indivSolde.ID  +
						" and (refus=0 or forced=1)" );
					foreach( DataRow resaRow in resaSelect.Rows )
					{
						ResaInfos fr = new ResaInfos();
						fr.codeRetour = codeAcces.Passage_Autorise;
						// Marking the reservation as stored keeps saveIndividuResa from saving it
						// again.
						fr.enregistrer = true;
						fr.id_mivenix = (int)resaRow["id"];
						fr.jourOfResa =  (DateTime)resaRow["jour"];
						fr.jourReserved =  (DateTime)resaRow["DATE_REPAS_RESA"];
						fr.individu = indivSolde.ID;
						retour.resas.Add( fr );
					}
				}
			}
			catch(AccesException e )
			{
				retour.codeRetour = e.Code;
			}
			catch(Exception)
			{
				retour.codeRetour = codeAcces.Erreur_inconnue;
			}
		
			return retour;
		}

		/// <summary>
		/// Each entry flagged doDelete is deleted, unless its end-of-reservation time has passed;
		/// it then gets DateResaDepassee and stays in the list. Each entry not yet stored is saved,
		/// and stored ones are left alone. If a charged reservation was added or removed and the
		/// individual already has a message, that message is refreshed with the new ticket balance.
		/// Other failures are only logged, and the list is returned as processed so far.
		/// </summary>
		public IndividuResaInfos saveIndividuResa( IndividuResaInfos individuResas )
		{
			try
			{	
				bool displayMessageSolde = false;
				// Deleted entries are collected and removed after the foreach, since removing them
				// during enumeration would break the loop.
				System.Collections.ArrayList toRemove = new System.Collections.ArrayList();
				foreach( ResaInfos resa in individuResas.resas )
				{
					// Entries without an individual take the ID of the enclosing record.
					if(resa.individu == 0 )
					{
						resa.individu = individuResas.individuInfos.ID;
					}
					
					if( resa.doDelete )
					{
						ReservationControl resaControle = new ReservationControl( this.getDataConnection() );
						try
						{
							// finResa stays at dateO when getFinResa throws. That skips the
							// deadline test and lets the delete proceed.
							DateTime finResa= QUAMERAFirebird.dateO;
							try
							{
								finResa = resaControle.getFinResa(resa);
							}
							catch
							{}
							if( finResa != QUAMERAFirebird.dateO && finResa < DateTime.Now )
							{
								throw new AccesException( codeAcces.DateResaDepassee );
							}
							// Only a deleted row that carried a non-zero amount triggers the
							// balance refresh.
							if( this.deleteReservation( resa.id_mivenix )  )
							{
								displayMessageSolde = true;
							}
							// The entry leaves the returned list even when no row matched the
							// delete.
							toRemove.Add(resa);
							QUAMERAConsole.WriteLine("Réservation supprimée : "+resa.jourReserved.ToString("dddd dd MMMM") , QUAMERAConsole.LogLevel.Always);
						}
						catch( AccesException e )
						{
							resa.codeRetour = e.Code;
						}
					}
					else if( !resa.enregistrer )
					{
						CheckAcces.saveReservation( resa , this.getDataConnection() );
						QUAMERAConsole.WriteLine(resa.ToString() , QUAMERAConsole.LogLevel.Always);
						if( resa.montant >0 )
						{
							displayMessageSolde = true;
						}
					}
				}
				
				foreach( ResaInfos resaToRemove in toRemove )
				{
					individuResas.resas.Remove( resaToRemove);
				}

				try
				{
					if(  displayMessageSolde && individuResas.individuInfos.message != string.Empty )
					{
						PorteMonnaiesIndiv PMIndiv = new PorteMonnaiesIndiv(this.getDataConnection());
						PMIndiv.CalculSolde( individuResas.individuInfos.ID);
						individuResas.individuInfos.message = "Solde : " + PMIndiv.PMTicket.getSolde().ToString()+ " €";
					}
				}
				catch
				{
				}
			}
			catch(Exception e )
			{
				QUAMERAConsole.WriteLine( e.Message );
			}
			return individuResas;
		}

		/// <summary>
		/// Deletes the PASSAGE row only while its passage column is null. Returns true only if that
		/// row also had a non-null, non-zero montant, which is checked before deleting. An id of 0
		/// or less does nothing and returns false.
		/// </summary>
		public bool deleteReservation( long idpassage )
		{
			bool retour = false;
			if( idpassage > 0 )
			{
				retour = SelectInt("select count(id) from PASSAGE where  id= "+idpassage.ToString()+" and passage is null "+
					" and montant is not null and montant <> 0 ") > 0;
				Exec("delete from passage where id= "+idpassage.ToString() + " and passage is null");
			}
			return retour;
		}

		/// <summary>
		/// Takes the earliest row dated today or later for userID that is not refused, or is
		/// forced, and that no other PASSAGE row references through its reservation column. The
		/// deadline check runs on a ResaInfos built from that row. If it raises an AccesException,
		/// the method returns other_erreur with its code and deletes nothing. Having no row, or any
		/// exception the inner catches do not handle, gives resa_not_found.
		/// </summary>
		public ResaDeletedInfos deleteNextResa( int userID , int readerID)
		{
			ResaDeletedInfos retour = new ResaDeletedInfos();
			try
			{
				DataTable resaTable = this._dataConnection.Select("select p.id, p.DATE_REPAS_RESA, pm.sous_service, i.nom, i.prenom from passage p " +
					" join individu i on i.id = p.individu " +
					" left join passage p2 on p2.reservation = p.id " +
					" join porte_monnaie pm on pm.id = p.porte_monnaie "+
					"  where " +
					" p.DATE_REPAS_RESA >= CURRENT_DATE " +
					" and (p.refus = 0 or p.FORCED = 1) and p.INDIVIDU = " + userID.ToString() + " and p2.RESERVATION is null " + 
					" order by p.DATE_REPAS_RESA " );
				if(resaTable.Rows.Count > 0)
				{
					ReservationControl resaControl = new ReservationControl(this.getDataConnection());
					ResaInfos resaInfos = new ResaInfos();
					resaInfos.individu = userID;
					resaInfos.jourOfResa = DateTime.Now;
					resaInfos.jourReserved = QUAMERADataRow.getDateTime( resaTable.Rows[0] , "DATE_REPAS_RESA");
					resaInfos.lecteur = readerID;

					try
					{
						resaControl.checkFinResaAtteind( resaInfos );
					}
					catch( AccesException e )
					{
						retour.result = ResaDeletedInfos.Result.other_erreur;
						retour.codeRetour = e.Code;
						return retour;
					}

					this._dataConnection.Exec("delete from PASSAGE where id = " + resaTable.Rows[0]["id"]);
					retour.result = ResaDeletedInfos.Result.OK;
					retour.date_repas_resa = resaInfos.jourReserved;
					retour.codeRetour = codeAcces.Passage_Autorise;
					retour.nomprenom = QUAMERADataRow.getString( resaTable.Rows[0] , "nom") + " " + 
						QUAMERADataRow.getString( resaTable.Rows[0] , "prenom") ;

					// Balance details are filled only when general balance display is on, and a
					// failure here is ignored after the delete has already happened.
					if(  ReaderBase.displaySoldeGeneral )
					{
						try
						{
							CheckAcces accesObj = new CheckAcces( this.getDataConnection() );
							IndivInfoSolde iis = accesObj.getSoldesIndividuID( userID.ToString() , readerID );
							// sous_service is compared as text, so 1 or 2 selects that sub-service
							// and anything else, including a null column, selects 0.
							int sousService = 0;
							if( resaTable.Rows[0]["sous_service"].ToString() == "2" )
							{
								sousService = 2;
							}
							else if( resaTable.Rows[0]["sous_service"].ToString() == "1" )
							{
								sousService = 1;
							}
							SoldeService ss = iis.soldeService( Service.C_Restauration , sousService);
							if( ss != null )
							{
								retour.soldeService = ss.solde;
								// The balance is shown for prepaid accounts, or for others when
								// the general postpaid display setting is on.
								retour.displaySolde = ss.prepaiement || ReaderBase.displaySoldePostpaiementGeneral;
							}
						}
						catch
						{}
					}
				}
				else
				{
					retour.result = ResaDeletedInfos.Result.resa_not_found;
				}
			}
			catch
			{
				retour.result = ResaDeletedInfos.Result.resa_not_found;
			}
			return retour;
		}

		private IndividuResaInfos saveIndividuResa_TEST( IndividuResaInfos input )
		{
			// Answers without the database: the first entry not flagged for deletion gets
			// Passage_Autorise, and each later one gets Autre_Refus.
			int count = 0;
			foreach( ResaInfos resa in input.resas )
			{
				if( !resa.doDelete )
				{
					if( count == 0 )
					{
						resa.codeRetour = codeAcces.Passage_Autorise;
					}
					else
					{
						resa.codeRetour = codeAcces.Autre_Refus;
					}
					count ++;
				}
			}
			return input;
		}

		public IndividuResaInfos getIndividuResaInfos_TEST( SendCheckAccesInfo input )
		{
			// Returns a fixed individual with two reservations four and five days ahead, built
			// without the database.
			IndividuResaInfos retour = new IndividuResaInfos();
			retour.codeRetour = codeAcces.Passage_Autorise;
			retour.individuInfos  = new IndivInfoBase(  );
			retour.individuInfos.NomPrenom = "Paul Martin" ;
			retour.individuInfos.ID = 10256;
			retour.individuInfos.IsEleve = true;

			ResaInfos resa = new ResaInfos();
			resa.codeRetour = codeAcces.Passage_Autorise;
			resa.id_mivenix = 256;
			resa.jourOfResa = DateTime.Now.AddDays( 1 );
			resa.jourReserved = DateTime.Now.AddDays( 4 );
			resa.individu = 10256;
			retour.resas.Add( resa );

			resa = new ResaInfos();
			resa.codeRetour = codeAcces.Passage_Autorise;
			resa.id_mivenix = 257;
			resa.jourOfResa = DateTime.Now.AddDays( 1 );
			resa.jourReserved = DateTime.Now.AddDays( 5 );
			resa.individu = 10256;
			retour.resas.Add( resa );

			return retour;
		}

		#endregion

		#region PreEncaissement

		/// <summary>
		/// Counts pre-encaissements with no DATE_TRAITEMENT. -1 signals that the count failed, and
		/// getIndivInfoSolde passes it through unchanged.
		/// </summary>
		public int getNPreEncaissement()
		{

			try
			{
				return this.getDataConnection().SelectInt("select count(*) from PRE_ENCAISSEMENT where DATE_TRAITEMENT is null");
			}
			catch
			{
				return -1;
			}	
		}

		/// <summary>
		/// Inserts one row with an id from the PRE_ENCAISSEMENT generator and the server's current
		/// timestamp, and returns false instead of throwing on any failure.
		/// </summary>
		public bool savePreEncaissement( Encaissement enc )
		{
			try
			{
				this.getDataConnection().Exec("insert into PRE_ENCAISSEMENT (ID,INDIVIDU,DATE_PRE,MONTANT,SERVICE,SOUS_SERVICE) values (GEN_ID(PRE_ENCAISSEMENT,1)," + 
					enc.individu.ToString()+",current_timestamp,"+
					QUAMERAFirebird.ToSqlDecimal( enc.montant ) + "," + ((int)enc.service).ToString() + "," + enc.sous_service.ToString() +
					")");
				return true;
			}
			catch
			{
				return false;
			}
		}
		#endregion

		#region SendPassage Done
		/// <summary>
		/// fonction appelé par le lecteur pour sauvegarder un passage
		/// </summary>

		public codeAcces savePassageDone( PassageInfos infos , bool waitReponse )
		{
			// Keeps only the code from the full overload.
			return this.savePassageDone(infos).codeRetour ;
		}

		/// <summary>
		/// Records a passage the reader already let through. Every check is disabled and
		/// forceAccessAllowed is set, and CreatePassage runs without the doSavePassage test used by
		/// checkAcces. Badges longer than 6 characters count as full numbers here. A 7-character
		/// badge is full here, while checkAcces keeps the caller's flag for it. infos.count sets
		/// how many passages the record holds.
		/// </summary>
		public CheckAccesInfos savePassageDone( PassageInfos infos )
		{
			CheckAccesInfos retour = new CheckAccesInfos(infos);
			try
			{
				CheckAcces accesObj = new CheckAcces( this.getDataConnection() );
				accesObj.NotCheckAcces = true;
				accesObj.NotCheckDroit = true;
				accesObj.NotCheckResaObligatoire = true;
				accesObj.forceAccessAllowed = true; // on force l'acces autorisé

				accesObj.isManualPassage = infos.isManuel;
				
				accesObj.SetJourHeure( infos.jourHeure );
				accesObj.nombre = infos.count ; 

				
				if( infos.userID > 0 )
				{
					accesObj.CheckIndiv( infos.userID, infos.readerID );  // vérification individu
				}
				else
				{
					accesObj.CheckBadge( infos.badge, infos.readerID , (infos.badge.Length > 6)?true:false  );  // vérification badge
				}
							
				accesObj.CreatePassage();                                // on valide le passage en base
				
				this.SetResultFromAccesObj( accesObj, retour );  // renvoi du resultat 
			
				// Only the access service gets counts here, unlike checkAcces, which also counts
				// catering.
				if( accesObj.service == Service.C_Acces  )
				{
					CountPassage countPassage;

					countPassage = getCountPassage( retour.inputInfos.readerId);
		
					retour.countPassageOnReader  = countPassage.countPassageOnReader;
					retour.countPassageOnService = countPassage.countPassageOnService;
				}
			}
			catch( AccesException e)
			{
				retour.codeRetour = e.Code;
				if( e.info != "" ) retour.message = e.info;
			}
			catch( Exception e )
			{
				retour.message = e.Message;
				retour.codeRetour = codeAcces.Erreur_inconnue;
			}
			return retour;
		}
		#endregion

		#region getPhoto
		public byte[] getPhoto( int individuID )
		{
			// Photos are read through the separate photo connection.
			return DataMIVENIXLoader.GetPhoto( this.getDataConnectionPhoto() , individuID );
		}
		#endregion

		#region getList
		public ListIndividuInfo getListIndividus( bool withHavePhotoInfo , ProgressDelegate progress )
		{
			IndivInfo.GetListIndivParams loadParam = new IndivInfo.GetListIndivParams();
			try
			{
				// Each TOUCHPANEL_PARAMS column is a 1/0 flag, except the extra where clause. If
				// either of the first two reads fails, the outer catch skips the rest. The tempo
				// and where-clause reads fail independently and leave loadParam's defaults in
				// place.
				loadParam.commensaux = (this.getDataConnection().SelectInt("select LIST_INDIVIDU_ADD_COMMENSAUX from TOUCHPANEL_PARAMS") == 1);
				loadParam.individuWithoutBadge = (this.getDataConnection().SelectInt("select LIST_INDIVIDU_ADD_NO_BADGE from TOUCHPANEL_PARAMS") == 1);
				try
				{
					loadParam.tempo = (this.getDataConnection().SelectInt("select LIST_INDIVIDU_ADD_TEMPO from TOUCHPANEL_PARAMS") == 1);
				}
				catch
				{}
				try
				{
					loadParam.otherWhereClause = this.getDataConnection().SelectValue("select LIST_INDIVIDU_WHERE from TOUCHPANEL_PARAMS").ToString();
				}
				catch
				{}
			}
			catch
			{
			}

			IndivInfo[] iis = IndivInfo.LoadListIndiv( this.getDataConnection() , loadParam  );
			ListIndividuInfo retour = new ListIndividuInfo();
			foreach( IndivInfo ii in iis)
			{
				if( ii.ID == 22726 || ii.ID == 24932 )
				{
					System.Threading.Thread.Sleep(1);
				}
				retour.add( ii );
				// The photo date is looked up per individual, and a failure leaves that
				// individual's photoDate unset without stopping the list.
				if( withHavePhotoInfo  )
				{
					try
					{
						ii.photoDate = DataMIVENIXLoader.havePhoto( this.getDataConnectionPhoto() , ii.ID );
					}
					catch
					{
					}
				}
			}
			return retour;
		}
		#endregion

		#region ForcerRefus Done

		/// <summary>
		/// procedure appelé lors d'un forcerrefus
		/// </summary>
		public CheckAccesInfos forcerRefus( int indivID  , int v_readerID )
		{
			CheckAccesInfos result = new CheckAccesInfos();
			try
			{
				// Runs CheckAcces.forcerRefus for the individual and reader at the current time,
				// then calls CreatePassage without a doSavePassage test. Errors map to codes as in
				// checkAcces.
				CheckAcces accessCheckObj = new CheckAcces( this.getDataConnection() );
				accessCheckObj.SetJourHeure( DateTime.Now );
				accessCheckObj.forcerRefus( indivID , v_readerID );   // on effectue le forcerrefus
				accessCheckObj.CreatePassage();                       // on valide le passage en base

				this.SetResultFromAccesObj( accessCheckObj, result );    // renvoi du resultat 
			}
			catch( AccesException e)
			{
				result.codeRetour = e.Code;
				if( e.info != "" ) result.message = e.info;
			}
			catch( Exception e )
			{
				result.message = e.Message;
				result.codeRetour = codeAcces.Erreur_inconnue;
			}
			return result;
		}
		#endregion

		public virtual object getConfig( object v_currentconfig )
		{
			// Returns null; being virtual, it can be overridden to return a configuration.
			return null;
		}

		public CountPassage getCountPassage( int v_readerID )
		{
			// Access-service count at the current moment.
			return this.getCountPassage( Service.C_Acces , v_readerID , DateTime.Now );
		}


		public void initPassageCompteur( System.Collections.Generic.List<int> v_lecteursIDInCount )
		{
			// Replaces the cached access counter. The reader list is also passed to counters that
			// getCountPassage builds for other services.
			_lecteursIDInCount = v_lecteursIDInCount;
			_passageCompteur = new PassageCompteur( this.getDataConnection() , Service.C_Acces , v_lecteursIDInCount );
		}

		public CountPassage getCountPassage(Service service,  int v_readerID , DateTime jour )
		{
			// Access reuses the cached counter, while each other service gets a new
			// PassageCompteur on every call. On any failure both counts are -1, and callers copy
			// that into their results.
			CountPassage countPassage = new CountPassage();
			try
			{
				if( _passageCompteur == null )
				{
					initPassageCompteur(null);
				}

				if( _repas == null )
				{
					try
					{
						this._repas = new MIVENIXDataObjectList( this._dataConnection.Select("select id, designation from repas") );
					}
					catch( Exception e)
					{
						QUAMERAConsole.WriteLine("Erreur chargement liste repas "+e.Message);
					}
				}

				// compteur du service demandé, pour le jour demandé (le repas est celui de l'heure courante)
				PassageCompteur compteur = ( service == Service.C_Acces ) ? _passageCompteur : new PassageCompteur( this.getDataConnection() , service , _lecteursIDInCount );
				// Only the date of jour is kept, and the time of day comes from now. For example,
				// a jour at midnight with the clock at 13:05 queries that day at 13:05.
				PassageCompteurOnreaderList plist = compteur.getCountPassage( jour.Date.Add( DateTime.Now.TimeOfDay ) );
				countPassage.countPassageOnReader  = plist.getCount( v_readerID );
				countPassage.countPassageOnService = plist.getCount();
				if( _repas != null )
				{
					countPassage.repasDes = this._repas.getDesignation( compteur.currentRepas );
				}
			}
			catch( Exception e)
			{
				countPassage.countPassageOnReader  = -1;
				countPassage.countPassageOnService = -1;
				QUAMERAConsole.WriteLine("Erreur sur le calcul du nombre de passage : "+e.Message);
			}
			return countPassage;
		}


		#region fonctions fichiers de maj
		public bool  loadMAJ()
		{
			throw new Exception("Nom imlémenté");
		}
		public void sendFileToServeur( string path )
		{
			throw new Exception("Nom imlémenté");
		}

		// Gestion du fichier Individu / Badge
		public void loadFichiersBadgesFromServeur()
		{
			throw new Exception("Nom imlémenté");
		}

		public string loadFichierIndividuFromServeur()
		{
			throw new Exception("Nom imlémenté");
		}

		public bool loadFiles()
		{
			throw new Exception("Nom imlémenté");
		}

		public string enrollerBadge( int individu, string badgeToSave )
		{
			throw new Exception("Nom imlémenté");
		}

		#endregion
		#region fonctions privées

		/// <summary>
		/// Copie des diverse valeur calculé en base dans l'objet de retour ou l'objet d'affichage
		/// </summary>
		private void SetResultFromAccesObj( CheckAcces aa, CheckAccesInfos ca )
		{
			// Time, code, service, log and forced flag are always copied. The fields that depend
			// on an individual are copied only when the check loaded one.
			ca.dateheureServeur = DateTime.Now;
			ca.codeRetour = aa.codeRetour;
			ca.service = aa.service;
			ca.messageLog = aa.ErrorMsg;
			ca.forceAccessAllowed = aa.forceAccessAllowed;

			if( aa.individu != null )
			{       
				if( aa.individu != null )
				{
					ca.individu = aa.individu;
				}

				ca.soldeService = aa.SoldeService;
				ca.displaySolde = aa.displaySolde;
				ca.creditRepas = aa.CreditRepas;
				ca.alarmCreditRepas = aa.alarmCreditRepas;
				ca.montantRepas = aa.montantRepas;
				ca.montantPassage = aa.montantPassage;
				ca.finDroits = aa.FinDroits;

				// An error message takes precedence; otherwise an allowed access shows the
				// reader's name.
				if( aa.ErrorMsg != "" )
				{
					ca.message = aa.ErrorMsg;
				}
				else if ( aa.service == Service.C_Acces &&  aa.codeRetour == codeAcces.Passage_Autorise && aa.reader != null )
				{
					ca.message = aa.reader.name;
				}

				// The reserved meal day is only set for catering checks that found a reservation.
				if( aa.service == Service.C_Restauration && aa.resaInfos != null )
				{
					ca.dateRepasResa = aa.resaInfos.jourReserved;
				}
				ca.boissonAdd = aa.boissonAdd;
			}

			if( aa.getPrestation() != null )
			{
				ca.prestationDes = aa.getPrestation().designation ;
			}

			// A technical key badge flips one shared NotCheck flag each time it is processed and
			// reports the new state. checkAcces copies these flags into every new CheckAcces, so
			// the change applies from the next check onward.
			if( aa.badge != null )
			{
				ca.badge = aa.badge;
				if( aa.badge.Type == BadgeType.BadgeTechnique)
				{
					switch( aa.badge.Fonction )
					{
						case BadgeFonction.FB_CleControleAcces:
							NotCheckAcces = !NotCheckAcces;
							if( NotCheckAcces )
							{
								ca.message = "Contrôle accès désactivé";
							}
							else
							{
								ca.message = "Contrôle accès activé";
							}
							QUAMERAConsole.WriteLine(ca.message);
							break;
						
						case BadgeFonction.FB_CleControleDebit:
							NotCheckDroit = !NotCheckDroit;
							if( NotCheckDroit )
							{
								ca.message = "Contrôle débit désactivé";
							}
							else
							{
								ca.message = "Contrôle débit activé";
							}
							QUAMERAConsole.WriteLine(ca.message);
							break;
						
						case BadgeFonction.FB_CleControleReservation:
							NotCheckResaObligatoire = !NotCheckResaObligatoire;
							if( NotCheckResaObligatoire )
							{
								ca.message = "Contrôle résa désactivé";
							}
							else
							{
								ca.message = "Contrôle résa activé";
							}
							QUAMERAConsole.WriteLine(ca.message);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Connection handling does nothing here, and testConnexion always reports success.
		/// </summary>
		private void connect()
		{}
		public void disconnect()
		{}	
		public void quit()
		{}
		public void sendMessageToServeur( string msg)
		{}

		public bool testConnexion()
		{
			return true;
		}

		#endregion
	}

}
