namespace Point.MVC6
{
    // HomeController.4.cs imports this type's members with `using static`; none is called.
    public static class MembershipManager
    {
    }
}
