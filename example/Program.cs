// Beispiel: ein Prüfprogramm steuert das Netzteil über gbl_steuer_netzteil (hier ein TTI-Doppelnetzteil als Stand-in).
using System;
using System.Globalization;
using Geraete.Geräteklassen;
using Geraete.Global;
using Pruefsystem_allg;
using Stubs;

CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("de-DE");

using var tti = new netzteil_tti_standin();
tti.kanal[0].last_ohm = 100; // Prüfling mit 100 Ohm an Ausgang 1

var allg = new allgemein();
var netzteil = new gbl_steuer_netzteil(allg, new netzteil_tti("127.0.0.1", tti.port));
netzteil.connect();
netzteil.set_volt(1, 24);
netzteil.set_curr(1, 0.5);
netzteil.PowerOn(1);
Console.WriteLine("Spannung Kanal 1: " + netzteil.getSpannung(1) + " V");
Console.WriteLine("Strom Kanal 1: " + netzteil.getStrom(1) + " A");
netzteil.PowerOff(1);
netzteil.disconnect();
