/*
 * Exposes two fixed GUID strings as read-only static properties.
 */
namespace obvoTix.School.Exam.Enums
{
	internal static class ListItemId
	{
		internal static string Class => "98F33379-CD28-4FF8-8C9C-D5324541AFC8";
		internal static string ClassRoom => "BBE5A307-9D87-434E-B90B-E5F497D87854";
	}
}
