/*
 * Stand-in for the vendor's port I/O driver (ycc.dll), for machines without it: only the two
 * calls FlashMgr.Is9SeriesMB makes. No PCI device answers here, so a configuration read returns
 * 0xFFFFFFFF, as an absent device does.
 */
static unsigned long long config_address;

void gb_outpd(unsigned int Port, unsigned long long DataValue)
{
    if (Port == 0x0CF8)
        config_address = DataValue;
}

unsigned int gb_inpd(unsigned int Port)
{
    (void)Port;
    (void)config_address;
    return 0xFFFFFFFFu;
}
