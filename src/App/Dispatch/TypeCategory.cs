namespace App.Dispatch
{
	internal enum TypeCategory
	{
	}
}
