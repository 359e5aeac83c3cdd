/*
 * The two themes, dark and light, available to themed items.
 */
namespace RALRITIA.UI
{
	public enum NBTheme
	{
		Dark,
		Light
	};
}
