/*
 * Data holder for an image's uuid and three thumbnail URLs.
 */
using System;

public class CraftARImage
{
    public String uuid;
    public String thumbnail60Url;
    public String thumbnail120Url;
    public String thumbnail320Url;
}
