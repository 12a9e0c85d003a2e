#region Using Statements

#endregion
namespace GameLibrary
{
}
