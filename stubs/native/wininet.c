/* Stand-in for wininet.dll: InternetGetConnectedState reports a LAN connection when an interface other than
   loopback is up with an address. Built into libwinInet.so, the name Mono looks for. */
#include <ifaddrs.h>
#include <net/if.h>
#include <sys/socket.h>

int InternetGetConnectedState(int *flags, int reserved)
{
    struct ifaddrs *list, *i;
    *flags = 0;
    if (getifaddrs(&list) != 0) return 0;
    for (i = list; i; i = i->ifa_next)
        if (i->ifa_addr && (i->ifa_addr->sa_family == AF_INET || i->ifa_addr->sa_family == AF_INET6)
            && (i->ifa_flags & IFF_UP) && !(i->ifa_flags & IFF_LOOPBACK))
            *flags = 2; /* INTERNET_CONNECTION_LAN */
    freeifaddrs(list);
    return *flags != 0;
}
