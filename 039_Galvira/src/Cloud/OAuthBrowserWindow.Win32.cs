/*
 * Shows the authorization page in an embedded browser and watches each navigation; the first whose
 * URL starts with the redirect URL is handed to the callback, then the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace Galvira.Cloud
{
////////////////////////////////////////////////////////////////////////////
//
// OAuthBrowserWindow
//
public partial class OAuthBrowserWindow : Window
{
// PRIVATE INSTANCE VARIABLES
//
string              m_sRedirectURL;
Action<string>      m_fnRedirect;


// CONSTRUCTORS
//
public OAuthBrowserWindow(string sAuthURL, string sRedirectURL, 
                          Action<string> fnRedirect)
  {
  InitializeComponent();

  m_sRedirectURL = sRedirectURL;
  m_fnRedirect   = fnRedirect;

  m_aBrowser.Navigate(sAuthURL);
  }


// EVENT HANDLERS
//
void
Browser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
  {
  string sURL = e.Uri.ToString();

  // The match is a case-insensitive prefix test, so a redirect URL followed by a query string
  // still matches.
  if (sURL.StartsWith(m_sRedirectURL, 
                      StringComparison.OrdinalIgnoreCase))
    {
    m_fnRedirect(sURL);
    e.Cancel = true;
    Close();
    }
  }
}
}
