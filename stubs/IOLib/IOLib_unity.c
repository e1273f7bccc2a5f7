/* Stand-in for the game's native library IOLib_unity: GetDirs gives the bit mask of the
   machine's drive letters (bit 0 = A:). This machine has no drive letters, so the mask is 0. */
unsigned int GetDirs(void)
{
    return 0;
}
