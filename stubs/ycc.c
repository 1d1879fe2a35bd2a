/*
 * Stand-in for the vendor's port I/O driver (ycc.dll), for machines without it: only the two
 * calls FlashMgr.Is9SeriesMB makes. No PCI device answers here: whatever configuration address
 * is written to port 0xCF8, a read of 0xCFC returns 0xFFFFFFFF, as an absent device gives.
 */
void gb_outpd(unsigned int Port, unsigned long long DataValue)
{
    (void)Port;
    (void)DataValue;
}

unsigned int gb_inpd(unsigned int Port)
{
    (void)Port;
    return 0xFFFFFFFFu;
}
