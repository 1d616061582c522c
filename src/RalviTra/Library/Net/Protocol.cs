namespace RalviTra.Library.Net
{
   /// <summary>
   /// An enum of supported protocols throughout the library. Currently it is simply http/https but
   /// it can be expanded as needed. Any methods that need a protocol should accept the Protocol as a parameter 
   /// and not the string directly.
   /// </summary>
   public enum Protocol
   {
      /// <summary>
      /// Http is zero, so an unset Protocol field defaults to plain http.
      /// </summary>
      Http,
      Https
   }
}
