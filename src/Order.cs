/*
 * Lists command names for the debug console, each bound by XmlEnum to a string equal to its member
 * name, so serialized text and code names match. Values run without gaps from 0 to 56, and MAX
 * follows at 57. MAX also has its own XML name, so it parses like any other command.
 */
using System;
using System.Xml.Serialization;

/// <summary>
/// Debug console commands.
/// </summary>
[Serializable]
public enum Order
{
	/// <summary>
	/// XmlSerializer writes and reads the XmlEnum string, not the number, so renaming a member
	/// leaves stored text valid only while the attribute keeps its old string.
	/// </summary>
	[XmlEnum("addgold")]
	addgold = 0,
	[XmlEnum("fbfriends")]
	fbfriends = 1,
	[XmlEnum("standardset")]
	standardset = 2,
	[XmlEnum("addsilver")]
	addsilver = 3,
	[XmlEnum("addprime")]
	addprime = 4,
	[XmlEnum("activerecharge")]
	activerecharge = 5,
	[XmlEnum("openlevel")]
	openlevel = 6,
	[XmlEnum("addexpa")]
	addexpa = 7,
	[XmlEnum("winlevel")]
	winlevel = 8,
	[XmlEnum("openallpanel")]
	openallpanel = 9,
	[XmlEnum("killall")]
	killall = 10,
	[XmlEnum("restart")]
	restart = 11,
	[XmlEnum("addcard")]
	addcard = 12,
	[XmlEnum("buffercard")]
	buffercard = 13,
	[XmlEnum("collectionlimit")]
	collectionlimit = 14,
	[XmlEnum("freecamera")]
	freecamera = 15,
	[XmlEnum("loselevel")]
	loselevel = 16,
	[XmlEnum("newname")]
	newname = 17,
	[XmlEnum("connect")]
	connect = 18,
	[XmlEnum("saveprofile")]
	saveprofile = 19,
	[XmlEnum("openallitemencyclopedia")]
	openallitemencyclopedia = 20,
	[XmlEnum("updatespecialoffer")]
	updatespecialoffer = 21,
	[XmlEnum("resetachieves")]
	resetachieves = 22,
	[XmlEnum("godmode")]
	godmode = 23,
	[XmlEnum("resetprofile")]
	resetprofile = 24,
	[XmlEnum("nofx")]
	nofx = 25,
	[XmlEnum("lq")]
	lq = 26,
	[XmlEnum("fboffer")]
	fboffer = 27,
	[XmlEnum("tegraoffer")]
	tegraoffer = 28,
	[XmlEnum("contextoffer")]
	contextoffer = 29,
	[XmlEnum("rateme")]
	rateme = 30,
	[XmlEnum("shadow")]
	shadow = 31,
	[XmlEnum("pushmsg")]
	pushmsg = 32,
	[XmlEnum("pushmsg2")]
	pushmsg2 = 33,
	[XmlEnum("pushon")]
	pushon = 34,
	[XmlEnum("resetfblike")]
	resetfblike = 35,
	[XmlEnum("openfbpage")]
	openfbpage = 36,
	[XmlEnum("offerday")]
	offerday = 37,
	[XmlEnum("fbrequestoffer")]
	fbrequestoffer = 38,
	[XmlEnum("fbrequestreset")]
	fbrequestreset = 39,
	[XmlEnum("fblike")]
	fblike = 40,
	[XmlEnum("crash")]
	crash = 41,
	[XmlEnum("startevent")]
	startevent = 42,
	[XmlEnum("reddiamond")]
	reddiamond = 43,
	[XmlEnum("fbsharing")]
	fbsharing = 44,
	[XmlEnum("lowres")]
	lowres = 45,
	[XmlEnum("restoreres")]
	restoreres = 46,
	[XmlEnum("rdmp")]
	rdmp = 47,
	[XmlEnum("dumplaunchinfo")]
	dumplaunchinfo = 48,
	[XmlEnum("logger")]
	logger = 49,
	[XmlEnum("gpgleaderboards")]
	gpgleaderboards = 50,
	[XmlEnum("gpgachievments")]
	gpgachievments = 51,
	/// <summary>
	/// These two keep mixed case in their XML names, and XmlSerializer matches enum text by exact
	/// case, so input must use this casing.
	/// </summary>
	[XmlEnum("debugGamePad")]
	debugGamePad = 52,
	[XmlEnum("axisChangeSpeed")]
	axisChangeSpeed = 53,
	[XmlEnum("offertimer")]
	offertimer = 54,
	[XmlEnum("fbinfo")]
	fbinfo = 55,
	[XmlEnum("xmas")]
	xmas = 56,
	/// <summary>
	/// 57 equals the number of members before it, 0 through 56, so it can serve as a count of the
	/// commands.
	/// </summary>
	[XmlEnum("MAX")]
	MAX = 57,
}
