/*
 * Builds a dash-grouped registration code from a hardware MD5 string, a hardware base and a
 * product number. The first 24 hash characters get a four-digit MD5 checksum in front, are
 * XOR-masked with a 16-bit value and encrypted with a key derived from the base and product. The
 * result is then scrambled digit by digit, remapped to letters and tagged by mode. Any exception
 * is logged and yields an empty string.
 */
using System;
using System.Text;
using System.Globalization;

namespace ActivationLib.Objects
{
	internal class ActivationCode
	{
		public enum ERegMode
		{
			Error = 0,
			FullPrior = 1,
			NoPrior = 2,
			RegPrior = 3
		}

		public string GenerateRegCode(ERegMode mode, string hwcode_md5, int product, int hwbase, bool differ)
		{
			try
			{
				
				string first_part = hwcode_md5.Substring(0,24);
				// For example, hwbase 10 and product 5 give "A" plus "005", so "A005"; the product
				// is padded to three hex digits.
				string second_part = hwbase.ToString("X") +product.ToString("X3");
				string uk_scode = first_part+second_part;

				//first_part дополняем contrcode, который является контрсуммой (md5) полученной из uk_scode
				string contrcode = lanvaria.Objects.Crypt.GetMD5_ASCII(uk_scode).Substring(0,4);
				//результат contrcode+first_part
				string intercode = contrcode+first_part;

				byte[] enc2;
                byte[] enc5_d;
				bool repeat;

				do
				{
					Random rand = new Random();//instance of random number class
					string rand_value = rand.Next(65536).ToString("X4");
					// With differ false the mask is fixed, so the same inputs give the same code;
					// otherwise a new mask is drawn on each pass.
					if(differ == false) { rand_value = 47298.ToString("X4");}
					//random
					StringBuilder sb1 = new StringBuilder();//string result:
					sb1.Append(rand_value);

					//loop for int digits in string
					for(int i2=0;i2<intercode.Length;i2++)
					{
						int int_i2 = int.Parse(intercode.Substring(i2,1), NumberStyles.HexNumber);//digit i2 in string int
						// Each intercode digit is XORed with mask digit i mod 4, so C (12) against
						// 5 gives 9; the mask itself leads the string.
						int int_ri2 = int.Parse(rand_value.Substring(i2%4,1), NumberStyles.HexNumber);//digit i2 in random number 
						sb1.Append((int_i2^int_ri2).ToString("X"));//xor
					}
					//обычное X скобируем в ASCII 
					string pe1_com = lanvaria.Objects.Crypt.HexToS(sb1.ToString());
					string st1 = "SALT_PLACEHOLDER";
					st1+=hwbase.ToString();
					st1+="SECRET_PLACEHOLDER";
					st1+=product.ToString();
					enc2 = lanvaria.Objects.Crypt.GetSHA256Bytes(Encoding.Default.GetBytes(st1));
					byte[] enc4 = Encoding.Default.GetBytes(lanvaria.Objects.Crypt.EncryptBFAnsi(pe1_com, Encoding.Default.GetString(enc2)));
					// The loop draws the mask again as long as EncryptDbl34 sets repeat.
					enc5_d = Arithmetic.EncryptDbl34(Arithmetic.GetCopy(enc4), out repeat);
				}while(repeat);


				string pe2_com = lanvaria.Objects.Crypt.SToHex(Encoding.Default.GetString(enc5_d));

				StringBuilder sb2 = new StringBuilder();
				for(int i2=0;i2<second_part.Length;i2++)
				{
					int int_i2 = int.Parse(second_part.Substring(i2,1), NumberStyles.HexNumber);//digit i2 in string int
					int int_ri2 = int.Parse(pe2_com.Substring(2+(3*i2)%pe2_com.Length,1), NumberStyles.HexNumber);//digit i2 in string of pe2_com
					sb2.Append((int_i2^int_ri2).ToString("X"));//xor
				}

				string pe3_com = pe2_com + sb2.ToString();

				string pe4_com = pe3_com;
				for(int i2=2;i2<pe4_com.Length;i2++)
				{
					int i2_x = i2;
					int i2_y = i2_x-2;
					// Even steps XOR position i with i-2, and odd steps XOR position length-i with
					// the digit two places to its right. Because the string is rewritten in place,
					// later steps read earlier results, so the order of the steps matters.
					if(i2%2 == 1)
					{
						i2_x = pe4_com.Length-i2;
						i2_y = i2_x+2;
					}
					int int_i2 = int.Parse(pe4_com.Substring(i2_x,1), NumberStyles.HexNumber);
					int int_ri2 = int.Parse(pe4_com.Substring(i2_y,1), NumberStyles.HexNumber);
					pe4_com = pe4_com.Remove(i2_x,1).Insert(i2_x,(int_i2^int_ri2).ToString("X"));
				}
				//char replace
				string pe6_com = pe4_com.Replace("A","W");
				pe6_com = pe6_com.Replace("B","L");
				pe6_com = pe6_com.Replace("C","Q");
				pe6_com = pe6_com.Replace("D","J");
				pe6_com = pe6_com.Replace("E","R");
				pe6_com = pe6_com.Replace("F","F");

				string last_chr = pe6_com.Substring(pe6_com.Length-1,1);
				string pe7_com = pe6_com;
				switch(mode) 
				{
					case ERegMode.FullPrior:
						// Replace swaps every occurrence of the final character, not only the last
						// position.
						pe7_com = pe6_com.Replace(last_chr,"X");break;
					case ERegMode.NoPrior:
						pe7_com = pe6_com.Replace(last_chr,"S");break;
					case ERegMode.RegPrior:
						pe7_com = pe6_com.Replace(last_chr,"Y");break;
					default:
						pe7_com = pe6_com;break;
				}

				//разбиваем для удобства на группка, с разделителями
				int group = 6;
				// Subtracting one avoids a trailing dash: 12 characters give one break, and 13
				// give two, leaving one character after the last dash.
				int group_cnt = (pe7_com.Length-1)/group;
				for(int i3=0;i3<group_cnt;i3++)
				{
					pe7_com = pe7_com.Insert(i3+(i3+1)*group,"-");
				}

				return pe7_com;
			}
			catch(Exception ex)
			{
				lanvaria.LogServer.Log.Write(ex.ToString());
				return "";
			}
		}
	}
}
