/*
 * Translates line types between the ELineType values used by the subscriber connection logic and
 * the ELineTypeSorted values used to order lines in user modes, with one static overload for each
 * direction. The two switches mirror each other, so a listed value converted one way and back
 * returns the value it started from. A value that neither switch lists becomes the not-available
 * member, so that value is lost on a round trip.
 */
using System;

namespace lanvaria.Objects {
	[Serializable]
	public class CLineTypeConverter {
		/// <summary>
		/// The private constructor stops callers from creating instances, so the class is used only
		/// through its static methods.
		/// </summary>
		private CLineTypeConverter() {
		}

		/// <summary>
		/// Метод, обеспечивающий корректную сортировку линий по типу для 
		/// пользовательских режимов
		/// </summary>
		/// <param name="type">тип линии для логики подключения абонента</param>
			public static ELineTypeSorted ConvertLineType(ELineType type) {
				// Each case returns at once, so no case falls through. For example, ltGSMLine maps
				// to ExtGSM, and the reverse overload maps ExtGSM back to ltGSMLine.
				switch(type) {
					case ELineType.ltExtLine:
						return ELineTypeSorted.ExtFXO;
					case ELineType.ltE1:
						return ELineTypeSorted.ExtE1;
					case ELineType.ltE1native:
						return ELineTypeSorted.ExtE1native;
                    case ELineType.ltGSMLine:
                        return ELineTypeSorted.ExtGSM;
					case ELineType.ltOutIP:
						return ELineTypeSorted.ExtIP;
					// Локальные номера:
					case ELineType.ltIntAnalog:
						return ELineTypeSorted.IntFXS;
					case ELineType.ltIntUSB:
						return ELineTypeSorted.IntUSB;
					case ELineType.ltIntIP:
						return ELineTypeSorted.IntIP;
					case ELineType.ltIntIPGate:
						return ELineTypeSorted.IntGate;
					case ELineType.ltIntVirtual:
						return ELineTypeSorted.IntVirtual;
					case ELineType.ltOutSipXML:
						return ELineTypeSorted.ExtSipXML;
					case ELineType.ltExchangeSip:
						return ELineTypeSorted.ExtSipExchange;
					case ELineType.ltDynamicSip:
						return ELineTypeSorted.ExtSipDynamic;
					case ELineType.ltNotAvailable:
						return ELineTypeSorted.NA;
					// An ELineType value with no case of its own is reported as NA instead of
					// throwing. This includes a value cast from an out-of-range integer.
					default:
						return ELineTypeSorted.NA;
				}
			}

			/// <summary>
			/// Метод, обеспечивающий корректную сортировку линий по типу для 
			/// пользовательских режимов
			/// </summary>
			/// <param name="type">тип линии для логики подключения абонента</param>
			public static ELineType ConvertLineType(ELineTypeSorted type) {
				switch(type) {
					case ELineTypeSorted.ExtFXO:
						return ELineType.ltExtLine;
					case ELineTypeSorted.ExtE1:
						return ELineType.ltE1;
					case ELineTypeSorted.ExtE1native:
						return ELineType.ltE1native;
                    case ELineTypeSorted.ExtGSM:
                        return ELineType.ltGSMLine;
					case ELineTypeSorted.ExtIP:
						return ELineType.ltOutIP;
					// Локальные номера:
					case ELineTypeSorted.IntFXS:
						return ELineType.ltIntAnalog;
					case ELineTypeSorted.IntUSB:
						return ELineType.ltIntUSB;
					case ELineTypeSorted.IntIP:
						return ELineType.ltIntIP;
					case ELineTypeSorted.IntGate:
						return ELineType.ltIntIPGate;
					case ELineTypeSorted.IntVirtual:
						return ELineType.ltIntVirtual;
					case ELineTypeSorted.ExtSipXML:
						return ELineType.ltOutSipXML;
					case ELineTypeSorted.ExtSipExchange:
						return ELineType.ltExchangeSip;
					case ELineTypeSorted.ExtSipDynamic:
						return ELineType.ltDynamicSip;
					case ELineTypeSorted.NA:
						return ELineType.ltNotAvailable;
					// This mirrors the forward default: an unlisted or out-of-range
					// ELineTypeSorted value becomes ltNotAvailable instead of throwing.
					default:
						return ELineType.ltNotAvailable;
				}
			}
		}
}
