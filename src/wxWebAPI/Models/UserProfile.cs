/*
 * Holds the user profile models. UserProfile pairs an uploaded image string with Default, a fixed
 * Base64 fallback image. APP_User holds one authenticated car owner's record, mixing strings,
 * ints, a DateTime and a nullable sex. Nothing here decodes or validates Base64 text. Default is a
 * public field with an initializer rather than a property, so each new UserProfile starts with the
 * same literal and a caller can overwrite it per instance. In APP_User, sex is int?, so an unset
 * value stays null rather than 0. Balance, endurance, integral and card are plain ints and read 0
 * until assigned.
 */
using System;
using System.Web;
using Common;

namespace wxWebAPI.Models
{
    /// <summary>
    /// This class has no logic for choosing between profileStr and Default; both values are only
    /// stored. profileStr is null until assigned, and Default is never null unless a caller sets it
    /// so.
    /// </summary>
    public class UserProfile
    {
        /// <summary>
        /// 用户上传的图片 Base64格式,调用方负责特殊字符的替换
        /// </summary>
        public string profileStr { get; set; }
        /// <summary>
        /// 头像图片的Base64格式
        /// </summary>
        public string Default = "iVBORw0KGgoAAAANSUhEUgAAAIEAAACBCAYAAADnoNlQAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAABM4SURBVHhe7V0JkFTFGVYJ4BFjDg888CgVUqmkYk6RylExZS4MBhNjySneiCB4oAiLICJ4AqIGBFYBFVg5NAqCJh6gS8BdmL1Yjj3YXe7pHqhKosGr83+9Peu8ef/MzuzOzOs3+/6qj2P3f6+7/+9/ff7dfVQ+SnV19YllZWW9CEMIEwmFhFXl5eX/or93EiIA/f9TgsLf0Z/h90ZvFQHP4Xm8pxfea5IIxCbZsWNH14qKit6Eu4iolYRaIvGLbdu2qZqaGlVfX6+amprU3r171f79+9XBgweVEEJDSqkikYj+O/oz/B560MdzeB7vwfvwXrwf6SA9pIv0TVYCyaVUVlZeQESMIqwlfExfqKqrq1O7d+/WJILYbAHvRzpID+kifZOP0Zs3b77QZDGQbAgMTIYeRyirqqpStbW1as+ePfrr5cjKFZA+8oH8IF9UW5Qjn4FDZEiKi4uPC4VCg8mu79HXr7++ffv2sWTYAuQP+UR+Kd/rkH+UwxQpkFSFDNiNDDiFvihJba7+0qLtt1+A/CLfyD/KgfKgXKaIgSSSLVu2nEvGmkv4H76mbLfvuQLKgfKgXCgfymmKHEhUqJfdnb6W2WSgI+iNe93OZwsoF8qHcqK8KLcxQccVtJXoRJFR/o0vJV/JjwfKifKSE/wH5e+wfQYqfF9Cw86dO/Om2k8XKDfKDzvAHsY0+S/01Z9GBV66detWPSHDGaejAXaAPWAX2MeYKj+FCngVFVSgXfRbbz/bgD1gF9gHdjImyx8pKSk5ngo3D5Mpto/zvQbsAzuRvebDbsaE/hYzxVuGtq+jdPzaC9jJ9BXKYD9jSn8KVWt9CIcaGxvZwgZIDtgN9oMdjUn9JZTxEeTFnwXVf/sA+8GOsKcxrf2ilDqaMjwdvd2OOvTLNGBH2JPsOgP2Naa2U4qKijpRM7YQa+9B+59ZwJ6wK+wLOxuT2yVUZXUhT122ffv2YPiXJcCusC/sDHsb09sh8EzK2MtYMQscILuAfWFn2NuaGsH0ARYENUDuEFMjLLCij0Bt1GNoqwIHyC1gbxP3ON1Q4Y2EQqFh6LUGnUBvALvD/uDBUJJbIQ/sg/FrMAz0FrC/mUfI7YQSJXoBJXo4mAiyA+ABfIAXQ1F2xSwGlQVTwXbBTDGX52TRidJ5FosbXEYCeAvwQvzMNVRlRyiBfljmDDqCdgK8mL0P/QxlmRV6MSKCRNAPsBvgBzyBL0Nd5oRevBTBkVzCfoGsWK/kioeVmDVYiXG9VHjYmSp83TdU+JpjVHjoSfr/4t4fKTGzv5LLpmj9iA/nP0yE0lJDXWaEXtgX41FfTgjt2KzEc6NUePg5zWSnCzgGPR+p3si/30KAJ/AF3gyF7RMTFt7gt6BQWVWsxON/UeH+X+HJTRf9Oykx5XdKht5m07MN4Au8ZWS0QG1Lga9GA3t2KTHnFhUe0IUns72AM8y4RkUa7beJGS0UGCrbJuRJZ1VUVPzXL7OCctMqqr7P4smLAiTe8R1dS8gXxiq58hEl/z5DyVceU/Klcbo/IMZcRE7UmX8+ihtPUXLdUjYftgC8gb8tW7acaShNX8gJ5vmlMygXT0hKnLjvYiJ7uors2sY+70JTrZJvzVdi0qWJmxQ41HOjqfNo75DZdBLnGUrTE/Kg8wmfWj8nIMJKPHMdTxJBTL5Myc1v8c+miupNSjxxVUJnEI/9WUUO7uef9RjgDzyCT0Nt6kLeUwgv4l5sDegLFNOvZokJDz9byfcW88+1EbJ0rRJ3fpdNTzzwa2sdwdQGhYba1ISGF6dTh+KI7bWAeOZ6npBpl1MHMUsOTESLp6/l06XaAjUT+5yHAI/gE7wailsX8pqHcPwK90JbIJc/xBOBMX0O5jPQkeSaB/H8Hay+1wCf4NVQnFwwL0Bec8jmEYEeBTBDQHQOOf1sQb45z90Zpc5ippuhTAB8gteUtsHjjB0EMnIvsgL7mlT4tvOchifoXjqnn2XIVx935SV8w8kq0mCfDcErdRAHGaoTC3nLepy1w73EBnAjAfHwFZ7O8Ytnh7nzhBEDo+slwCvxu85QzQsiUwjWrhFgQcfVDlOtgFlCTj9nQGdx7I+d+SLI4hW8vkcAr+A3aQQSdRzG2zw5JCb9ymlotL8bXmF1c46qDSo86FhH/sQ9P7BuFRL8gmdDuVvol2W2xgvID1c7DKyNPP1qVtcriIVjXHmU/3ye1fUKJh6x3FDuFJzAiagU7kEbIKb2cRp48HEqUlPG6nqGvY0qfNOpjnwiboHV9RDgmQYAPQz1Xwo5x0hr5wZ2hlx9ATH7Jl7XY8iiBxz5BGTZe6yuVwDP4NtQ/6XQD9fYOirA6p7DsOQQke2lrK7n2FOvwtee6MgvRg+srkcAz9TyrzXUNwuNH7uSE3xk6zRxeFQPp1EnXcrq2QLx9FBHfsM3d7NqOtlMI38E3o0L6BXD3ji2nXvAc9AX7zAoQb7xN17XEsiNr7vzXPIGq+sVwDd4Ny6gRwV32zo01HP0sQYd0Dl7i0OZghTUQTzNkW/54n28rkcwQ8W7jQtoJ1iBixw4Za8hHu3nMKYYdwmrZxt0fGNsvif8nNXzCuCbeF9uXEB3CutsXTAKjzzfaUxLV+niIV+f6cg3Oos2RSCZBaU67QC43In+8wWn6Dnqt+pZwVhjyrcX8LqWQYbeceQbQPg7p+sVwDv4Ry1wCQ474JS8hFz11JcbQ4ABXXwT5atxYK9rGlkuLuB1PYI55OISOMFA3PbFKXkF8fydDuOFb79QycoPWF2bgb0PruHt/BGsrhcA7+BfLxrZFEso18x2GC1827kq0rCd1fUFqOaK3/1kyxDXxB6OhxPMw/1/nFLOgYCRG052Gszy2P5UINctcZRJB51QWTndXAK8g380B2/YssXM1aOmZsCPG0I5xDcL8rWZrF4uAd6J/9Vwgo24EZRTyjXEI39yGApRRJyeHyFm3+gs27Q/snq5BHgH/2gOamyZI4iP6cfCEafnR8iXxjvKhq1wnF4uAd7BP5wgYsvCUXwAqZh3G6vnR6AssWULjziP1cslwDv4R3Nw2BYnEON7Owwl7v8Fq+dHYNrYUTYqK6eXS5jVxMOoCY7YEliKKeFYQ2GCyLZZtjaByhC/T8KG6W/wTk7wCWoCVsETIFgzbppYPPgbf48QKO+u0DgqI8rK6ucY4N+qmgAQT/zVaTAC9hzauMevVWDHNA7MiC8P9ixy+jmGqQk+tapPoLG7zjWm1oa754fNcfx+cAZxUMkPlitx309d5UDZcPYB+1yOEdsnsGZ00IK6Kk26y4DAkBOsi9lzgIk4jgIno2FllH3OA4B3PTqgP6yZJ3AgfEDJlx9U4Vu7uw066FgVqa3gn/MYcslEd36Hn6OPxLPt/IKWeQKqDqyZMWRB7Rbi88IDuzoMa+UcAtY+4sLKdGi8pR3blhlD+sOatYNkEE8OdBgXzUKkrpLV9Qpi0T3uPFq8AtqydkDVgT2riMmw7UP3WNuSXrYGOSRId+Sv8HZe1xK0rCLSH1bFEyQDqtZYI9u0IdU1F3DjKdRJbGB1bUFLPAFVB9ZFFiVEU40r3kAHnXhsbBx158gTAcvinK5NaIksoj+sjDFMBLn6aZfBxaNXetf5ouEsvnpHfrAuYPHZhlG0xBhaHW2cAOKh3zuMDsilk1jdrEIcdC166d3S1Zt4fcsA3nW0MYT+Y+2+AxbU4w7fcobT+AM6K/nuS7x+luBaHibgVDVO1zaAb/CuHQBCnQNrdyAlgj60Ii6kG1+h3PAqq59pcAdWial/sHZOIB5mB9IK4wLaCcb45QzjWLAnh9EwTW58jdXPFOQ/CnXN40gXQSKWrAmkArMXcYxxAct3JbcCHF3nIAMYfHzWjomRa+e6HeC6rytZ+T6rbyvAt2NXsu3nEyQFVb9i1hAnKUD/TnoTCzpv7HPpAtPXOCwjLt4BTZIsXsk/YynMwtHH9fX1xxoXaBb64Vqbzy9MCjhC/MEQBqKAhmvtjU5qqlFiym/d7x/QxTd7I2PBnlQCoZrA3jOLUgEcAaeHxX+pAJqHF8aSTpo1Hb5+VP83d3O/c2BX3Tdgn7McCc8swmlWNp9elirkmjl6lOAijZAWaXAqZj5CA30Ayw6qTAfgmWqCnoZ6p5B3lOfDvYf65NNRPV3kiQk/Y/U5YL9g/PMa2BxbVcw+4wckPccQQt5h9YmmaWHPLt0MOAhE9PKB1Jycu9xCPDVERfb7az4lHmZomPhEUxxoafPZxukCW73iiUwpIgk7ieOewyohq+sjgNdWzzaGUE1h9Snn6cB1MUaqNUFNufM5gg4P43R9BPAKfg3ViYWqiiFW33eQBrCtPZZIcdf3WD0XqMrHDGDss/LthbyujwBecZ+FoTqx+OHmk1QhNzkPxUZvn9PjgE0vsc/iXZyeX2AWjFK7+QRCtcFUX88ZGGAiJ5bIdLa6x1+u4feaAHyCV0Nx6+KX29Bag74oO5bIogdYPQ44ZCr2WX3BFqPnB4BH8JnWbWgQ8hr770VMhoP7XVfmpnNBleuIGXqXrfcetgYTS5jevYgQDCMq/HBDagLE1wJ6ZNCURiwlhonx0c0+rA3AH3hsdViYSMh75vmuNsB8/9JJrjUEfWEmp58EeCb2HTq6eclEnQanbyNMLdC2u5Ih5EHdCf64NR3kF6/UU8MO4gBsAmnLSmL1RtdeAgBp6OVjy50BvIE/coKzDKVtE+pQFOAefi4RT4G9ipXvK7n6meZra+PG9S3Aev/6Iv4dKQD9CFcYWxSUJtJGHvRhm5mKXcgQwBv4M1S2XUpKSo4nT2rwdKtaTZkmUi65X+86wqRPQmJiMaqnkqVv8u9MA7h1ndsu7wLlSYz5vj5+VxZNbl5p9GgbGvgCb+DPUNk+oZddQcOL3KwpHNinYwRx2hcCN+Nj+lMBrqLTp4Zm8stEzfP6k0TyRWyaSTH8bO28uLshF8fzgifwBd4MhZkRqlaKstZJ3BlScsU0ff28a+UvFVz/TSUmX9bcadv2IZ9GJlG1Qc856GijG77F5ykZaLiJFUndTJFzsWm0A+AJfBnqMic0xOhGniUyFm/QsEMvynA3iyYFqtxxvZR49lYd9RPZVuJtBw1pUx6QFxyegbyl1FRFcdOpSswdnrFAVfBDPEnwZajLrJB39UNUSnvmDnAPgL4VJFVDDeis4wQRHoa7hXCEPPdeq0B5xP4Hseje5iNrmCv2OeAkEx2z2MYtbOAF/IAnQ1l2hBKYm/YGVvpa5AfLlJj4S7bwLlAVC0fRX7qPYvkTArXeqqeUeLiv67o8FqO/3aY+DXihWqDtcwKpCnqb5AgVjY2NbEbigU6eGPsTvrCxuOX05ip+0yoqvA9PKksV6Pi+/7ISMweo8NCv8baIYuT5Sr6ziH9PHMAHeMnYaKA1wRQkJXg4af+gprzZ87nCRYH2/dEr9UlfeU18IqDZWDNHX+7F2sdA3wOJvg/3DgJ4qKioOIzIMENRboScoA85w2eu2URqz/SBU8xMWwuGnank4gm6mnQ824GB4Fgxs7/rbKYWYJ/lkvtdTQTsDx7ICS431ORWQqHQMIxHWzqK20upI3QxXwhgVA89u5aNYVHeADUoNtIk6DijaY3WCrA77A8eDCXeCHVEZuKwA4EQ7aEnsRlHey9XzeqYVX5bgQ9q8mW8PalzCXvD7mT/WYYK70QpdTRlZGHjnBHuzKLNX3CXFVe9+BXy3Rd18xlvW9gbdof9DRXeSlFRUSfqIyxrmjOyJZP6GFof3mBmJbAXElPoxrawM+wNuxsK7BDqnHQhz1wOD9UHUgftfmYhpZ5ZNDXActjbmN4ugWeiitJ9hHbMKgZwA/Y0fYBF1tUA8UJt1DFUVc1Ar9UXwSg+AOxoVgVnwr7G1PYLOcJIjF8ztuDUQQH7wY6wpzGtvwQTGJT5Q6lOMQdwAnYjGx7ybCIoU4KpTHKEcixuBP2E1AA7mdNGy3M+FZwtCYVCJ1B7VohlzqB5SA7YxxwiUUjNwFeNCfNHyLGvosJJRL7ky/b3TAH2MOHhEnYyJstPIe/uRoUsQm/XD/cs5AL4+mEP2AX2MabKfyGP70toQFh0Rx1KotwoP+wAexjTdCzBNmkq/Hjq/X6EY1Q6SscR5UR5UW76+gtS3i6ez0LG6E7OMIcMcgTtYr46A8qF8lF5P0F5qeo/25ggkKjQKOI8Ms58OAO+lHxpJlAOlAflovIVopymyIEkktLS0jPIWFMJEkes4Kwdv40mkF/kG/mnckTIAaahXKaIgaQqaCvpqxlMBlxHVaf+mmyfZ0D+kE/kl/K9HvkP2vwMCRmzB31R48mw5ZhMwfEr+NK87j8gfeQD+TEx/5AC5NdkPZBsCDlDT8JowlrCx1hixdeHixyy3Y/A+5EO0sNx8Ujf5AP54Y+KDSS7gmP6qbfdmwi4m7CSvsI6whdwDMy/79q1S9//h4kp3AgKEvH1xtcg0Z/h99CDPp7D83gP3of34v1IB+khXaRvshKITULEfI1I6kUkDULVTP/GiGM1YSP9u5YQMficfoav+fOYn9VCD/r0bzxXgPfQv3vhvSaJPJKjjvo/ZjrPNvKYbfsAAAAASUVORK5CYII=";
    }

    /// <summary>
    /// 认证车主信息
    /// </summary>
    public class APP_User
    {
        /// <summary>
        /// 手机号码
        /// </summary>
        public string loginid { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        public string nickname { get; set; }

        /// <summary>
        ///  加密后的图片 
        /// </summary>
        public string profile { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public int? sex { get; set; }

        /// <summary>
        /// 生日
        /// </summary>
        public string birthday { get; set; }

        /// <summary>
        /// 简介
        /// </summary>
        public string notes { get; set; }

        /// <summary>
        /// 余额
        /// </summary>
        public int Balance { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// 设备ID
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// 汽车型号
        /// </summary>
        public string carType { get; set; }

        /// <summary>
        /// 牌照
        /// </summary>
        public string plate { get; set; }
        /// <summary>
        /// 续航里程
        /// </summary>
        public int endurance { get; set; }

        /// <summary>
        /// 出厂日期
        /// </summary>
        public string productionDate { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public int integral { get; set; }

        /// <summary>
        /// 卡
        /// </summary>
        public int card { get; set; }

    }
}
