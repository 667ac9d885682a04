/*
 * Enumerations for reading QIF input: the kind of data a section holds, its date layout, reader
 * option flags, and reader states from Start to EndOfText or Error.
 */
using System;


namespace Galvira.Qif
{
public enum QifDataType
{
	Unknown,
	Bank,
	Cash,
	CCard,
	Invst,
	OthA,
	OthD,
	OthL,
	OthT,
	Cat,
	Class,
	Memorized
};


public enum QifDateFormat
{
	Unknown,
	OriginalQuicken,
	EuropeanQuicken,
	WisoMeinGeld
};


public enum QifReaderFlags
{
	None =				0,
	WisoMeinGeld =		0x1
};


public enum QifReaderState
{
	Start,
	Type,
	Account,
	Option,
	Clear,
	UnknownHeader,
	TransactionItem,
	CategoryItem,
	UnknownItem,
	EndOfText,
	Error
};


}
