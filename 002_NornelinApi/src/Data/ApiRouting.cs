/*
 * Holds the API's relative endpoint paths as string constants, grouped by resource: account,
 * books, additions, categories, ratings and the stat route. None of the paths has a leading slash.
 */
namespace Nornelin.Api.Data
{
	public static class ApiRouting
	{
		public const string AccountInfo = "api/account/info";
		public const string AccountRegister = "api/account/register";
		public const string AccountToken = "api/account/token";

		/// <summary>
		/// The query path uses the plural books segment, while the single-book actions below use
		/// the singular book segment.
		/// </summary>
		public const string BookQuery = "api/books";
		public const string BookAdd = "api/book/add";
		public const string BookUpload = "api/book/upload";
		public const string BookEdit = "api/book/edit";
		public const string BookDelete = "api/book/delete";
		public const string BookGet = "api/book/get";
		public const string BookBulkGet = "api/book/bulkget";

		public const string AdditionPut = "api/additions/put";
		public const string AdditionDelete = "api/additions/delete";

		public const string CategoryQuery = "api/categories";
		public const string CategoryAdd = "api/category/add";
		public const string CategoryDelete = "api/category/delete";
		public const string CategoryEdit = "api/category/edit";
		
		public const string RatingPut = "api/rating/put";
		public const string RatingGet = "api/rating/get";

		/// <summary>
		/// The path segment is stat rather than rating, although the constant is named
		/// AutoRatingPut.
		/// </summary>
		public const string AutoRatingPut = "api/stat/put";
	}
}
