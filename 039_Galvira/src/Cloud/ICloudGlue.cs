/*
 * Declares a contract for starting a main activity from a fragment activity with a request code, a
 * wallet and a callback taking a wallet and a flag, and for closing it.
 */
using System;
using Galvira.Forms;
using Galvira.Interweb;
using Galvira.Crypto;
using Galvira.SubFS;
using Galvira.Json;
using Galvira.AppBase;

namespace Galvira.Cloud
{
    public interface ICloudGlue
    {
        void StartMainActivity(
            AndroidX.Fragment.App.FragmentActivity aStartingActivity,
            int nRequestCode,
            WalletInfo aWalletInfo,
            Action<WalletInfo, bool> fnClosed
            );
        void CloseMainActivity();
    }
}
