namespace libusbK
{
}
