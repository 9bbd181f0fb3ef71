namespace Point.MVC6
{
    // HomeController.CustView.cs imports this type's members with `using static`; none is called.
    public static class MembershipManager
    {
    }
}
