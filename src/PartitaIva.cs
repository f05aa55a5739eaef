/*
 * Validates Italian VAT numbers and tax codes. PartitaIva checks an 11-digit VAT number with a
 * weighted digit sum; one variant also rejects numbers that begin with 8 or 9. CodiceFiscale
 * checks a tax code's 16-character layout against eight patterns and, in strict mode, its final
 * check letter. CheckCodiceFiscalePI accepts a value that passes either check.
 */
using System;

namespace Cruscotto2018
{
	/// <summary>
	/// Descrizione di PartitaIva.
	/// </summary>
	public class PartitaIva
	{
		/// <summary>
		/// Replacement for a digit at an odd index: digit d adds ListaPari[d], so 1 adds 2 and 7
		/// adds 5.
		/// </summary>
		private static int[] ListaPari = new int[] {0, 2, 4, 6, 8, 1, 3, 5, 7, 9 };

		public PartitaIva()
		{
			
		}

		public static bool CheckPartitaIva(string PartitaIva)
		{
			// Length must be exactly 11; a null argument throws here.
			if (PartitaIva.Length !=11) 
			{
				return false;
			}
			int Sum=0;
			for (int i=0;i<11;i++)
			{
				string strValue = PartitaIva.Substring(i,1);
				// Rejects any non-digit, so the int.Parse below never fails.
				int myVal = "0123456789".IndexOf(strValue);
				if (myVal==-1) 
				{
					return false;
				}
				int iValue =int.Parse(strValue);
				if (i % 2 == 1) iValue=ListaPari[myVal];
				Sum += iValue;
			}
			// Example: for 01000000008, index 1 holds 1, which is replaced by 2, and index 10 adds
			// 8. The sum is 10, so the number passes. An all-zero number sums to 0 and is refused.
			return ( Sum % 10 == 0 && Sum!=0 );
		}

		public static bool CheckPartitaIva89(string PartitaIva)
		{
			int i;
			if (PartitaIva.Length !=11) 
			{
				return false;
			}
			int Sum=0;
			for (i=0;i<11;i++)
			{
				string strValue = PartitaIva.Substring(i,1);
				int myVal = "0123456789".IndexOf(strValue);
				if (myVal==-1) 
				{
					return false;
				}
				int iValue =int.Parse(strValue);
				if (i % 2 == 1) iValue=ListaPari[myVal];
				Sum += iValue;
			}
			bool b1 = ( Sum % 10 == 0 && Sum!=0 );
			// per queste società lo stato rilascia codici con nove o otto all'inizio, applico degli ulteriori controlli
			if (PartitaIva.Length>=1) 
			{
				if (b1) 
				{
					string c1 = PartitaIva.Substring(0,1);
					// Applied only after the checksum passes, so a leading 8 or 9 turns an
					// otherwise valid number into a failure.
					b1 = b1 && (c1!="9" && c1!="8");
				}
			}

			return b1;
		}
	}
	/// <summary>
	/// Descrizione di CodiceFiscale.
	/// </summary>
	public class CodiceFiscale
	{
		public static bool CheckCodiceFiscale(string cfins, bool p_strict)
		{
			// Every pattern below needs 16 characters, so together with this check only exactly 16
			// characters can pass.
			if (cfins.Length>16) //troppo lungo?
			{
				return false;
			}

			string sCF = cfins.ToUpper();
			string pattern1="^[A-Z]{6}\\d{2}[A-Z]\\d{2}[A-Z]\\d{3}[A-Z]{1}";
			string pattern2="^[A-Z]{6}\\d{2}[A-Z]\\d{2}[A-Z]\\d{2}[A-Z]{2}";
			string pattern3="^[A-Z]{6}\\d{2}[A-Z]\\d{2}[A-Z]\\d{1}[A-Z]{3}";
			string pattern4="^[A-Z]{6}\\d{2}[A-Z]\\d{2}[A-Z]{5}";
			string pattern5="^[A-Z]{6}\\d{2}[A-Z]\\d{1}[A-Z]{6}";
			string pattern6="^[A-Z]{6}\\d{2}[A-Z]{8}";
			string pattern7="^[A-Z]{6}\\d{1}[A-Z]{9}";
			// The patterns differ in how many of the later digit positions, counted from the
			// right, may be letters; pattern8 allows letters everywhere.
			string pattern8="^[A-Z]{16}";

			//filtra con le espressioni regolari le varie casistiche di omologia 
			//tra CF e CF didominio pubblico
			if ( (!System.Text.RegularExpressions.Regex.Match( sCF, pattern1 ).Success) &&
				(!System.Text.RegularExpressions.Regex.Match( sCF, pattern2 ).Success) && 
				(!System.Text.RegularExpressions.Regex.Match( sCF, pattern3 ).Success) && 
				(!System.Text.RegularExpressions.Regex.Match( sCF, pattern4 ).Success) && 
				(!System.Text.RegularExpressions.Regex.Match( sCF, pattern5 ).Success) && 
				(!System.Text.RegularExpressions.Regex.Match( sCF, pattern6 ).Success) && 
				(!System.Text.RegularExpressions.Regex.Match( sCF, pattern7 ).Success) && 
				(!System.Text.RegularExpressions.Regex.Match( sCF, pattern8 ).Success) )
			{
				return false;
			}

			if (!p_strict) //il controllo termina qui, passando per buono, altrimenti fa quello sotto
			{
				return true;
			}

			// After the patterns match, every character is a digit or capital letter, so
			// codici.IndexOf never returns -1.
			int iSommaCaratteri=0; //dichiara la somma dei caratteri di posizione dispari
			//Questa porzione di codice calcola il carattere di controllo con un'altro algoritmo più performante
			string codici = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
			// Maps each digit to the letter at its own position, so '0' and 'A' both become 'A'
			// and count the same.
			string codice_1 = "ABCDEFGHIJABCDEFGHIJKLMNOPQRSTUVWXYZ";
			string codice_2 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
			string codice_3 = "BAKPLCQDREVOSFTGUHMINJWZYX";
			//Questa porzione calcola la somma degli indici di posizione dispari ...
			for (int iIndiceCaratteri =1; iIndiceCaratteri <= 13; iIndiceCaratteri += 2)
			{
				// At odd indices 1 to 13, a character adds its position in codice_2, so 'A' or '0'
				// adds 0.
				iSommaCaratteri = iSommaCaratteri+ codice_2.IndexOf(codice_1[codici.IndexOf(sCF[iIndiceCaratteri])]);// codice di posizioni dispari
			}
			//.. e quella degli indici di posizione pari
			for (int iIndiceCaratteri = 0; iIndiceCaratteri <= 14; iIndiceCaratteri += 2)
			{
				// At even indices 0 to 14, codice_3 is used instead, so 'A' or '0' adds 1.
				iSommaCaratteri = iSommaCaratteri + codice_3.IndexOf(codice_1[codici.IndexOf(sCF[iIndiceCaratteri])]); //codici di posizione pari
			}
			//Controlla che la somma dei due numeri diviso 26 sia = della codifica esadecimale del resto (iCaratterediControllo - 65
			if ((iSommaCaratteri % 26) != sCF[15] - 65)
			{
				//qualcosa di sbagliato nella codifica c'è
				return false;
			}

			// Reached only when the sum modulo 26 equals the last letter's offset from 'A' (65): a
			// remainder of 0 needs 'A', and 2 needs 'C'.
			return true;
		}

		public static bool CheckCodiceFiscalePI(string cfins, bool p_strict)
		{
			// The tax-code check runs first; a value that fails it, such as an 11-digit number, is
			// then tried as a VAT number, which ignores p_strict.
			return CheckCodiceFiscale(cfins, p_strict) || (PartitaIva.CheckPartitaIva(cfins));
		}
	}
}
