/* Stand-in for the Windows system library KERNEL32.dll: the two pointer functions the module
   calls. A pointer is encoded by mixing it with a value that differs in each process. */
#include <stdint.h>

static uintptr_t secret(void)
{
    return (uintptr_t)&secret;
}

void *EncodePointer(void *pointer)
{
    return (void *)((uintptr_t)pointer ^ secret());
}

void *DecodePointer(void *pointer)
{
    return (void *)((uintptr_t)pointer ^ secret());
}
