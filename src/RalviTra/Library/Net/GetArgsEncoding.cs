namespace RalviTra.Library.Net
{
   /// <summary>
   /// Specifies the encoding to use when constructing a url for a get request
   /// when passing arguments
   /// </summary>
   public enum GetArgsEncoding
   {
      /// <summary>
      /// Encode the arguments in the query string, i.e. http://www.foo.com/bar?first=arg1&second=arg2
      /// </summary>
      Query,
      /// <summary>
      /// Add the Arguments to the end of the url, http://www.foo.com/bar/arg1/arg2
      /// </summary>
      Path,
   }
}
