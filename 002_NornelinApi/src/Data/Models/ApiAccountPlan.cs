namespace Nornelin.Api.Data.Models
{
	/// <summary>
	/// Defines subscription plans.
	/// </summary>
	public enum ApiAccountPlan
	{
		/// <summary>
		/// Free plan.
		/// </summary>
		Free = 0,
		/// <summary>
		/// Lite plan.
		/// </summary>
		Lite = 1,
		/// <summary>
		/// Standard plan.
		/// </summary>
		Standard = 2,
		/// <summary>
		/// Pro plan.
		/// </summary>
		Pro = 3,
		/// <summary>
		/// Ultra plan.
		/// </summary>
		Ultra = 4,

		/// <summary>
		/// Free plan without synchronizable book quotas.
		/// </summary>
		FreeUnlimited = 100,
	}
}
