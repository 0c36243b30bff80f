/*
 * WPF application class whose empty constructor adds no startup logic.
 */
using System.Windows;

namespace CheckReportClient
{
	public partial class App : Application
	{
		public App()
		{ }

	}
}
