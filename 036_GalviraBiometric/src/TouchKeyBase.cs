/*
 * Declares the contract a biometric backend fulfils for TouchKey, the kinds of biometric it can
 * report, and the callbacks that deliver a retrieved key or an error text.
 */
namespace Galvira.Biometric
{
public enum BiometricType
{
    None,
    Touch,
    Face,
    Unknown
};


public delegate void TouchKeySuccessHandler(byte[] vbTouchKey);
public delegate void TouchKeyFailureHandler(string sErrorText);


public interface ITouchKey
{
    BiometricType BiometricType { get; }
    string        BiometricName { get; }
    
    bool StoreTouchKey(string sTouchKeyName, byte[] vbTouchKey);

    bool RetrieveTouchKey(string sTouchKeyName, string sPrompt,
                          TouchKeySuccessHandler fnSuccessHandler,
                          TouchKeyFailureHandler fnFailureHandler);

    void EraseTouchKey(string sTouchKeyName);
    bool HaveTouchKey(string sTouchKeyName);
};

} // end namespace
